#!/usr/bin/env bash
# Installs PostgreSQL from Debian's packages when it is missing, starts it, creates the role and database of the
# sample config (src/CloudReporting/reporting.yaml) and loads db/schema.sql and stubs/users.sql. Safe to run again.
set -euo pipefail
cd "$(dirname "$0")/.."
if ! command -v pg_ctlcluster > /dev/null; then
	apt-get update
	DEBIAN_FRONTEND=noninteractive apt-get install -y postgresql
fi
service postgresql start
admin() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qtA -c "$1"; }
[ "$(admin "SELECT 1 FROM pg_roles WHERE rolname = 'reporting'")" = 1 ] ||
	admin "CREATE ROLE reporting LOGIN PASSWORD 'reporting'"
[ "$(admin "SELECT 1 FROM pg_database WHERE datname = 'reporting'")" = 1 ] ||
	admin "CREATE DATABASE reporting OWNER reporting"
for f in db/schema.sql stubs/users.sql; do
	PGOPTIONS="-c client_min_messages=warning" psql -v ON_ERROR_STOP=1 -q postgresql://reporting:reporting@localhost/reporting -f "$f"
done
