#!/usr/bin/env bash
# Starts the service on http://127.0.0.1:5000 with PostgreSQL and the Tableau and delivery
# stand-ins (scripts/prepare.sh). A new database gets the settings that point at them: the active
# tableau_config row (the Tableau stand-in) and the storage row (reports/ under the checkout).
DB=meldaro source "$(dirname "$0")/scripts/prepare.sh"
if [ "${NEW_DATABASE:-0}" = 1 ]; then
  PGPASSWORD=meldaro psql -q -h 127.0.0.1 -U meldaro -d meldaro -v ON_ERROR_STOP=1 -v out="$PWD/reports/" <<'SQL'
INSERT INTO ppserver.tableau_config (server, name, api_version, username, password, status, site_name, pat_token_name, pat_token_secrete, auth_type)
VALUES ('http://127.0.0.1:5101', 'Tableau', '3.4', 'admin', 'admin', true, '', '', '', '');
INSERT INTO ppserver."StorageConfig" ("ReportsOutputPath", "EnvironmentType", status) VALUES (:'out', 'local', true);
SQL
fi
dotnet run --no-build --project MeldaRo.WebApi --urls http://127.0.0.1:5000
