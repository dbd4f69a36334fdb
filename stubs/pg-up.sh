#!/usr/bin/env bash
# Brings up Debian's PostgreSQL 15, the server behind the OleDb stand-in, when it is down, with the
# role discardlayers and, if missing, the database discardlayers holding both schemas.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
pg_lsclusters -h | grep -q online || pg_ctlcluster 15 main start
as_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -qAt "$@"; }
[ "$(as_postgres -c "select 1 from pg_roles where rolname = 'discardlayers'")" = 1 ] ||
  as_postgres -c "create role discardlayers login createdb password 'discardlayers'"
if [ "$(as_postgres -c "select 1 from pg_database where datname = 'discardlayers'")" != 1 ]; then
  as_postgres -c "create database discardlayers owner discardlayers"
  cat "$root/stubs/framework_schema.sql" "$root/src/artwork_schema.sql" |
    PGPASSWORD=discardlayers psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -U discardlayers discardlayers
fi
