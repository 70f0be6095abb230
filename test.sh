#!/usr/bin/env bash
# Builds the solution (library, stand-in, example, tests) and runs the tests under Mono and Xvfb against a local PostgreSQL.
# Installs what is missing (run as root), starts PostgreSQL and makes the tests' role and database.
set -euo pipefail
cd "$(dirname "$0")"

missing=""
command -v mono >/dev/null || missing="$missing mono-complete"
command -v xvfb-run >/dev/null || missing="$missing xvfb xauth"
command -v pg_ctlcluster >/dev/null || missing="$missing postgresql"
if [ -n "$missing" ]; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi

# A socket lock left by a server that is no longer running would stop the start.
pg_isready -q || rm -f /var/run/postgresql/.s.PGSQL.*.lock
service postgresql start
sql() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(sql "select 1 from pg_roles where rolname = 'mallservice'")" = 1 ] || sql "create role mallservice login password 'mallservice'"
[ "$(sql "select 1 from pg_database where datname = 'mallservice_test'")" = 1 ] || sql "create database mallservice_test owner mallservice"

dotnet build JALVINO.Mall.Service.slnx
MONO_IOMAP=all xvfb-run -a dotnet test JALVINO.Mall.Service.slnx --no-build
