#!/usr/bin/env bash
# Builds Galmelio and runs its tests. Starts a PostgreSQL server of its own on 127.0.0.1:55432 when
# none answers there, and creates the test database anew with its schema (schema/*.sql).
set -euo pipefail
cd "$(dirname "$0")"
DBNAME="${GALMELIO_DBNAME:-galmelio_test_$(basename "$PWD" | tr -c 'a-z0-9\n' '_')}"
export GALMELIO_DB="Host=127.0.0.1;Port=55432;Username=postgres;Database=$DBNAME"
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
PGDATA_DIR="${GALMELIO_PGDATA:-/tmp/galmelio-pgdata}"
if ! "$PGBIN/pg_isready" -q -h 127.0.0.1 -p 55432; then
  if [ ! -s "$PGDATA_DIR/PG_VERSION" ]; then
    mkdir -p "$PGDATA_DIR" && chown postgres "$PGDATA_DIR"
    runuser -u postgres -- "$PGBIN/initdb" -D "$PGDATA_DIR" -A trust -U postgres >/dev/null
  fi
  runuser -u postgres -- "$PGBIN/pg_ctl" -D "$PGDATA_DIR" -l "$PGDATA_DIR/server.log" -w \
    -o "-c listen_addresses=127.0.0.1 -p 55432 -k /tmp" start >/dev/null
fi
PSQL=(psql -q -X -v ON_ERROR_STOP=1 -h 127.0.0.1 -p 55432 -U postgres)
"${PSQL[@]}" -d postgres -c "drop database if exists $DBNAME with (force)" -c "create database $DBNAME"
for f in schema/*.sql; do "${PSQL[@]}" -d "$DBNAME" -f "$f"; done
dotnet test tests/Galmelio.Tests/Galmelio.Tests.csproj --logger "console;verbosity=normal" "$@"
