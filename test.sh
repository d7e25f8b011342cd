#!/usr/bin/env bash
# Builds Galmelio and runs its tests. Starts a PostgreSQL server of its own on 127.0.0.1:55432 when
# none answers there (stubs/servers.sh), and creates the test database anew with its schema (schema/*.sql).
set -euo pipefail
cd "$(dirname "$0")"
DBNAME="${GALMELIO_DBNAME:-galmelio_test_$(basename "$PWD" | tr -c 'a-z0-9\n' '_')}"
export GALMELIO_DB="Host=127.0.0.1;Port=55432;Username=postgres;Database=$DBNAME"
source stubs/servers.sh
"${PSQL[@]}" -d postgres -c "drop database if exists $DBNAME with (force)" -c "create database $DBNAME"
for f in schema/*.sql; do "${PSQL[@]}" -d "$DBNAME" -f "$f"; done
dotnet test tests/Galmelio.Tests/Galmelio.Tests.csproj --logger "console;verbosity=normal" "$@"
