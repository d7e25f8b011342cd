#!/usr/bin/env bash
# Starts Galmelio: the servers it needs (stubs/servers.sh: PostgreSQL on 127.0.0.1:55432 when none
# answers there), the host's database with its schema (schema/*.sql) when it is missing (kept as it is
# on later starts), then the host on 127.0.0.1 (GALMELIO_PORT, default 5080) until Ctrl-C.
set -euo pipefail
cd "$(dirname "$0")"
DBNAME="${GALMELIO_DBNAME:-galmelio}"
export GALMELIO_DB="${GALMELIO_DB:-Host=127.0.0.1;Port=55432;Username=postgres;Database=$DBNAME}"
source stubs/servers.sh
if [ -z "$("${PSQL[@]}" -d postgres -tA -v name="$DBNAME" <<< "select 1 from pg_database where datname = :'name'")" ]; then
  "${PSQL[@]}" -d postgres -c "create database $DBNAME"
  for f in schema/*.sql; do "${PSQL[@]}" -d "$DBNAME" -f "$f"; done
fi
dotnet build stubs/Unibase.Host -v q -nologo
exec dotnet run --no-build --project stubs/Unibase.Host -- --urls "http://127.0.0.1:${GALMELIO_PORT:-5080}"
