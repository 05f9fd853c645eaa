#!/usr/bin/env bash
# Installs PostgreSQL 15 with orafce (the stand-in for Oracle) where missing, starts it, and creates
# the database hispre afresh with db/schema.sql and db/sample.sql. Run as root.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

if ! dpkg -s postgresql-15 postgresql-15-orafce >/dev/null 2>&1; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
if ! pg_lsclusters -h | grep -q '^15 *main'; then
  pg_createcluster 15 main >/dev/null
fi
if ! pg_lsclusters -h | grep -q '^15 *main *[0-9]* *online'; then
  # A server killed without shutting down leaves its socket lock behind, and while its pid lives on
  # (as a zombie, or reused) a new server refuses to start on it.
  rm -f /var/run/postgresql/.s.PGSQL.5432.lock
  pg_ctlcluster 15 main start
fi

as_pg() { (cd / && runuser -u postgres -- "$@"); }
for i in $(seq 1 30); do as_pg psql -qAtc 'select 1' >/dev/null 2>&1 && break; sleep 1; done

as_pg psql -q -v ON_ERROR_STOP=1 <<'SQL'
drop database if exists hispre with (force);
drop role if exists hispre;
create role hispre login password 'hispre';
create database hispre owner hispre;
SQL
as_pg psql -q -v ON_ERROR_STOP=1 -d hispre <<'SQL'
create extension orafce;
alter database hispre set search_path = public, oracle, pg_catalog;
SQL
export PGPASSWORD=hispre
for f in schema.sql sample.sql; do
  psql -q -v ON_ERROR_STOP=1 -h 127.0.0.1 -U hispre -d hispre -f "$here/$f"
done
echo "database hispre ready"
