#!/usr/bin/env bash
# Builds everything and runs all tests. Installs PostgreSQL where it is missing, starts it and
# creates the database afresh from 004_TelreNixDAC/schema.sql, and starts the Tableau Server
# stand-in on 127.0.0.1:5101.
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
dotnet build MeldaRo.sln
dotnet stubs/TableauServer/bin/Debug/net10.0/TableauServer.dll --contentRoot "$PWD/stubs/TableauServer" --urls http://127.0.0.1:5101 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
curl -s -o /dev/null --retry 30 --retry-connrefused --retry-delay 1 http://127.0.0.1:5101
dotnet test --no-build MeldaRo.sln
