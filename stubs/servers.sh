# Sourced by test.sh and start.sh: starts the servers the program needs on this machine when none
# answers, as root without systemd. PostgreSQL from Debian's packages on 127.0.0.1:55432, its data
# folder in GALMELIO_PGDATA (default /tmp/galmelio-pgdata).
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
