-- Tables of the report service, in the form ReportDbContext maps them.
CREATE SCHEMA IF NOT EXISTS ppserver;
SET search_path TO ppserver;

CREATE TABLE tableau_config (id bigserial PRIMARY KEY, server text, name text, api_version text,
    username text, password text, status boolean NOT NULL DEFAULT false, site_name text,
    pat_token_name text, pat_token_secrete text, auth_type text);
CREATE TABLE connected_app_config (id bigserial PRIMARY KEY, kid_connapp text, secret_connapp text,
    clientid_connapp text, adminusername_connapp text, site_name text, tab_config_id bigint,
    created_at timestamptz NOT NULL DEFAULT now(), created_by text, modified_at timestamptz NOT NULL DEFAULT now(), modified_by text);
CREATE TABLE folder_table (folder_id bigserial PRIMARY KEY, create_user text, folder_name text,
    parent_folder_id bigint NOT NULL DEFAULT 0, status integer NOT NULL DEFAULT 0, folder_path text,
    created_date timestamptz NOT NULL DEFAULT now(), updated_date timestamptz NOT NULL DEFAULT now());
CREATE TABLE mail_table (mail_id bigserial PRIMARY KEY, create_user text, to_address text, subject text,
    body text, attachments text, created_date timestamp, updated_date timestamp, tab_config_id bigint);
CREATE TABLE configure_table (config_id serial PRIMARY KEY, as_user text, filter_data text,
    parameter_data text, image_data text NOT NULL DEFAULT '', frequency text, view_content_url text,
    report_name text, export_type text, created_date timestamp NOT NULL DEFAULT now(),
    updated_date timestamp NOT NULL DEFAULT now(), data_source_workbook text,
    start_time timestamp NOT NULL DEFAULT now(), end_time timestamp NOT NULL DEFAULT now(), sch_interval bigint,
    permission integer NOT NULL DEFAULT 0, status integer NOT NULL DEFAULT 0, folder_id bigint,
    is_export integer NOT NULL DEFAULT 0, mail_id bigint, selected_columns text, site_name text,
    client_offset text, available_parameter_data text, max_runs bigint, runs bigint NOT NULL DEFAULT 0,
    schedule_data text, transpose_data boolean, sftp_enabled boolean, dynamic_csv_delimiter text,
    is_report_burst boolean, tab_config_id bigint, data_source_dashboard text, is_google_drive boolean,
    encryption_enabled boolean, encryption_password text, next_time timestamp, modified_by text,
    modified_at timestamp, prev_config text, is_embeded boolean, sftp_ids text, custom_report_name text,
    date_format text, is_customreport_timestamp_enabled boolean, is_generate_txt_enabled boolean,
    is_encapsulate_data_enabled boolean, filter_by_enabled boolean, filter_by text, mapping_id bigint,
    is_separate_mail boolean, cultures text);
CREATE TABLE job_table (job_id serial PRIMARY KEY, config_id integer NOT NULL, status integer NOT NULL DEFAULT 0,
    report_engine_name text, created_date timestamp NOT NULL DEFAULT now(), updated_date timestamp NOT NULL DEFAULT now());
CREATE TABLE report_burst_configure_table (id bigserial PRIMARY KEY, config_id bigint NOT NULL,
    filter_data text, parameter_data text, users text, user_type integer NOT NULL DEFAULT 1);
CREATE TABLE report_gen_history (report_gen_id bigserial PRIMARY KEY, config_id bigint NOT NULL,
    job_id bigint NOT NULL, creation_start_time timestamp NOT NULL, creation_end_time timestamp NOT NULL,
    sent_to text, exception text, creation_status boolean NOT NULL, data_length bigint NOT NULL,
    next_schedule_run timestamp, delivery_status boolean NOT NULL, report_size text, ha_node text,
    page_count integer NOT NULL, row_count integer NOT NULL, selected_columns text, export_type text,
    trigger_type text);
CREATE TABLE group_mapping (id bigserial PRIMARY KEY, site_name text, mapping_name text, workbook_name text,
    dashboard_name text, user_mapping_list text, status boolean NOT NULL DEFAULT true,
    created_at timestamp NOT NULL DEFAULT now(), created_by text, modified_at timestamp NOT NULL DEFAULT now(), modified_by text);
CREATE TABLE pat_user ("Id" bigserial PRIMARY KEY, pat_token_name text, pat_token_secret text,
    tableau_token text, is_locked boolean NOT NULL DEFAULT false, server text, created_at timestamp NOT NULL DEFAULT now());
CREATE TABLE "Reports" (id text PRIMARY KEY, name text, layout bytea, display_name text, workbook_id text,
    site_id text, template_id bigint NOT NULL, created_at timestamp NOT NULL, modified_at timestamp NOT NULL,
    deleted boolean NOT NULL DEFAULT false, created_by text, modified_by text, cultures text);
CREATE TABLE "Templates" (id bigserial PRIMARY KEY, name text, tab_config_id bigint NOT NULL,
    created_at timestamp NOT NULL, created_by text, modified_at timestamp NOT NULL, modified_by text);
CREATE TABLE "Sites" (id bigserial PRIMARY KEY, name text, content_url text, tableau_id text,
    created_date timestamp NOT NULL, created_by text, updated_date timestamp, updated_by text,
    tab_config_id bigint NOT NULL);
CREATE TABLE "SiteTemplateMapping" (id bigserial PRIMARY KEY, site_id bigint NOT NULL, template_id bigint NOT NULL);
CREATE TABLE "GeneratedReport" (gen_report_id bigserial PRIMARY KEY, config_id bigint NOT NULL,
    job_id bigint NOT NULL, folder_id bigint, gen_report_name text, report_path text, created_date timestamp NOT NULL);
CREATE TABLE "StorageConfig" (id bigserial PRIMARY KEY, "ReportsOutputPath" text, "EnvironmentType" text,
    "GsReportPath" text, status boolean NOT NULL DEFAULT true);
CREATE TABLE "SftpConfig" (id bigserial PRIMARY KEY, folder text);
CREATE TABLE "SmtpConfig" (id bigserial PRIMARY KEY, is_primary boolean);
CREATE TABLE "ServiceUrlConfig" (id bigserial PRIMARY KEY, "Url" text, "Status" boolean NOT NULL DEFAULT false);
CREATE TABLE "UserMapping" (id bigserial PRIMARY KEY, "Filters" text, "MailList" text);
