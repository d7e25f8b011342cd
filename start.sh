#!/usr/bin/env bash
# Starts Galmelio: the servers it needs (stubs/servers.sh: PostgreSQL on 127.0.0.1:55432 when none
# answers there), the host's database with its schema (schema/*.sql) when it is missing (kept as it is
# on later starts), the outside services' replacements (stubs/OutsideServices) on GALMELIO_INTEGRATIONS
# (default http://127.0.0.1:5090), then the host on 127.0.0.1 (GALMELIO_PORT, default 5080) until Ctrl-C.
set -euo pipefail
cd "$(dirname "$0")"
DBNAME="${GALMELIO_DBNAME:-galmelio}"
export GALMELIO_DB="${GALMELIO_DB:-Host=127.0.0.1;Port=55432;Username=postgres;Database=$DBNAME}"
source stubs/servers.sh
if [ -z "$("${PSQL[@]}" -d postgres -tA -v name="$DBNAME" <<< "select 1 from pg_database where datname = :'name'")" ]; then
  "${PSQL[@]}" -d postgres -c "create database $DBNAME"
  for f in schema/*.sql; do "${PSQL[@]}" -d "$DBNAME" -f "$f"; done
fi
export GALMELIO_INTEGRATIONS="${GALMELIO_INTEGRATIONS:-http://127.0.0.1:5090}"
export GALMELIO_CONFERENCE="${GALMELIO_CONFERENCE:-$GALMELIO_INTEGRATIONS/conference}"
export GALMELIO_MAPS="${GALMELIO_MAPS:-$GALMELIO_INTEGRATIONS}"
export GALMELIO_HOST="${GALMELIO_HOST:-http://127.0.0.1:${GALMELIO_PORT:-5080}}"
export GALMELIO_SERVICES_STORE="${GALMELIO_SERVICES_STORE:-/tmp/galmelio-services-$DBNAME.json}"
dotnet build stubs/OutsideServices -v q -nologo
dotnet build stubs/Unibase.Host -v q -nologo
dotnet stubs/OutsideServices/bin/Debug/net10.0/OutsideServices.dll --urls "$GALMELIO_INTEGRATIONS" &
SERVICES=$!
trap 'kill $SERVICES' EXIT
dotnet run --no-build --project stubs/Unibase.Host -- --urls "http://127.0.0.1:${GALMELIO_PORT:-5080}"
