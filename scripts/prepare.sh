# Sourced by test.sh and start.sh: installs what is missing (PostgreSQL, a JDK), starts
# PostgreSQL, creates the database $DB (owner meldaro, password meldaro, on 127.0.0.1) from
# TelreNix.DAC/schema.sql when it is missing, or afresh when FRESH=1 (NEW_DATABASE=1 then),
# builds the password utility stand-in's jar and the solution, and starts the Tableau Server
# stand-in on 127.0.0.1:5101 and the delivery stand-in on 127.0.0.1:5102 (outbox: outbox/).
# Both stand-ins stop when the calling script exits.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")/.."
missing=""
command -v pg_ctlcluster >/dev/null || missing="$missing postgresql"
command -v javac >/dev/null || missing="$missing default-jdk-headless"
if [ -n "$missing" ]; then
  apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi
service postgresql start
if [ "${FRESH:-0}" = 1 ] || [ -z "$(su postgres -c "psql -tA -v db=$DB" <<< "SELECT 1 FROM pg_database WHERE datname = :'db'")" ]; then
  su postgres -c "psql -q -v db=$DB" <<'SQL'
SELECT 'CREATE ROLE meldaro LOGIN PASSWORD ''meldaro''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'meldaro') \gexec
DROP DATABASE IF EXISTS :"db";
CREATE DATABASE :"db" OWNER meldaro;
SQL
  PGPASSWORD=meldaro psql -q -h 127.0.0.1 -U meldaro -d "$DB" -v ON_ERROR_STOP=1 -f TelreNix.DAC/schema.sql
  NEW_DATABASE=1
fi

jar_classes=$(mktemp -d)
javac -d "$jar_classes" stubs/PasswordUtility/PasswordUtility.java
mkdir -p MeldaRo.WebApi/Assets/Jar
jar cfe MeldaRo.WebApi/Assets/Jar/PasswordUtility.jar PasswordUtility -C "$jar_classes" .

dotnet build MeldaRo.sln
dotnet stubs/TableauServer/bin/Debug/net10.0/TableauServer.dll --contentRoot "$PWD/stubs/TableauServer" --urls http://127.0.0.1:5101 &
dotnet stubs/DeliveryServer/bin/Debug/net10.0/DeliveryServer.dll --outbox "$PWD/outbox" --urls http://127.0.0.1:5102 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
for port in 5101 5102; do
  curl -s -o /dev/null --retry 30 --retry-connrefused --retry-delay 1 http://127.0.0.1:$port
done
