#!/usr/bin/env bash
# Builds everything and runs all tests. Installs PostgreSQL where it is missing, starts it and
# creates the database afresh from 004_TelreNixDAC/schema.sql.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v pg_ctlcluster >/dev/null; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
service postgresql start
su postgres -c "psql -q" <<'SQL'
DROP DATABASE IF EXISTS meldaro;
DROP ROLE IF EXISTS meldaro;
CREATE ROLE meldaro LOGIN PASSWORD 'meldaro';
CREATE DATABASE meldaro OWNER meldaro;
SQL
PGPASSWORD=meldaro psql -q -h 127.0.0.1 -U meldaro -d meldaro -v ON_ERROR_STOP=1 -f 004_TelreNixDAC/schema.sql
dotnet test MeldaRo.sln
