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
# Mail from Debian's packages, each started when nothing answers on its port, with a local mailbox in
# GALMELIO_MAIL (default /tmp/galmelio-mail): IMAP (dovecot-imapd) on 127.0.0.1:10143, user galmelio,
# password galmelio; SMTP (opensmtpd) on 127.0.0.1:10025, delivering all mail to that mailbox.
MAIL_DIR="${GALMELIO_MAIL:-/tmp/galmelio-mail}"
answers() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
if [ -x /usr/sbin/dovecot ] && ! answers 10143; then
  mkdir -p "$MAIL_DIR/galmelio" && chown mail:mail "$MAIL_DIR/galmelio"
  echo "galmelio:galmelio" > "$MAIL_DIR/passwd"
  sed "s|@MAIL@|$MAIL_DIR|g" stubs/mail/dovecot.conf > "$MAIL_DIR/dovecot.conf"
  /usr/sbin/dovecot -c "$MAIL_DIR/dovecot.conf" </dev/null >>"$MAIL_DIR/start.log" 2>&1
fi
if [ -x /usr/sbin/smtpd ] && ! answers 10025; then
  mkdir -p "$MAIL_DIR/galmelio" && chown mail:mail "$MAIL_DIR/galmelio"
  sed "s|@MAIL@|$MAIL_DIR|g" stubs/mail/smtpd.conf > "$MAIL_DIR/smtpd.conf"
  /usr/sbin/smtpd -f "$MAIL_DIR/smtpd.conf" </dev/null >>"$MAIL_DIR/start.log" 2>&1
fi
