#!/usr/bin/env bash
# Installs what the program needs and is missing (Mono, Xvfb, PostgreSQL from Debian's packages),
# then starts the local PostgreSQL server that the form's default fields reach (localhost:2284, role
# operator, database postgres, trust authentication), creating it on first use, and loads the schema.
set -euo pipefail
cd "$(dirname "$0")"
bin=/usr/lib/postgresql/15/bin
data=${IMGREADER_PGDATA:-/var/lib/postgresql/imgreader}
port=2284

if ! command -v mono >/dev/null || ! command -v xvfb-run >/dev/null || [ ! -x "$bin/initdb" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-devel xvfb xauth postgresql >/dev/null
fi

run() { runuser -u postgres -- "$@"; }
if [ ! -s "$data/PG_VERSION" ]; then
  mkdir -p "$data" && chown postgres:postgres "$data"
  run "$bin/initdb" -D "$data" -U operator --auth=trust >/dev/null
fi
if ! run "$bin/pg_ctl" -D "$data" status >/dev/null; then
  run "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w \
    -o "-p $port -c listen_addresses=localhost -k /tmp" start >/dev/null
fi
# postgres is the form's default database; the tests use imgreader_test, so they leave it alone.
for db in postgres imgreader_test; do
  psql -h localhost -p "$port" -U operator -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'" \
    | grep -q 1 || createdb -h localhost -p "$port" -U operator "$db"
  PGOPTIONS="-c client_min_messages=warning" psql -q -h localhost -p "$port" -U operator -d "$db" \
    -v ON_ERROR_STOP=1 -f db/imgreporting.sql
done
echo "PostgreSQL is up on localhost:$port"
