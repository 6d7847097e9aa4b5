#!/usr/bin/env bash
# Installs what the build and the tests need on a Debian machine (Mono, PostgreSQL), starts
# PostgreSQL on localhost with the role and database of the test .config, then builds the solution
# and runs every test.
set -euo pipefail
cd "$(dirname "$0")/.."

if ! command -v mono >/dev/null || ! command -v pg_ctlcluster >/dev/null; then
	apt-get update -q
	DEBIAN_FRONTEND=noninteractive apt-get install -y -q mono-complete postgresql
fi

read -r pg_version pg_cluster < <(pg_lsclusters --no-header | awk 'NR == 1 { print $1, $2 }')
pg_ctlcluster "$pg_version" "$pg_cluster" status >/dev/null || pg_ctlcluster "$pg_version" "$pg_cluster" start
psql_postgres() { runuser -u postgres -- psql -v ON_ERROR_STOP=1 -tAc "$1"; }
[ "$(psql_postgres "SELECT 1 FROM pg_roles WHERE rolname = 'trackit'")" = 1 ] \
	|| psql_postgres "CREATE ROLE trackit LOGIN PASSWORD 'trackit'"
[ "$(psql_postgres "SELECT 1 FROM pg_database WHERE datname = 'trackit_test'")" = 1 ] \
	|| psql_postgres "CREATE DATABASE trackit_test OWNER trackit"

dotnet build TrackIt.Core.Configuration.sln
dotnet test TrackIt.Core.Configuration.sln --no-build
