#!/usr/bin/env bash
# Starts (start) or stops (stop) the servers the tests use, each in its own folder on 127.0.0.1:
# MariaDB on port 3307 (user root, no password, database parts_test) and PostgreSQL on port 5433
# (user postgres, trusted, database myob_test), and an FTP server on port 2121 (user parts,
# password parts, writing into /tmp/parts-test-services/ftp/root). MariaDB also holds the
# QuotePlus stand-in database of stubs/QuotePlus as quoteplus, for the user Master.
set -u
here=/tmp/parts-test-services
pgbin=$(ls -d /usr/lib/postgresql/*/bin | tail -n 1)
asPostgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

case "${1:-}" in
start)
    "$0" stop
    rm -rf "$here" && mkdir -p "$here/mariadb" "$here/postgres" && chmod 755 "$here"
    mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$here/mariadb/data" \
        --auth-root-authentication-method=normal > "$here/mariadb/install.log" 2>&1 || exit 1
    mariadbd --no-defaults --user="$(id -un)" --datadir="$here/mariadb/data" --bind-address=127.0.0.1 \
        --port=3307 --socket="$here/mariadb/mariadb.sock" --pid-file="$here/mariadb/mariadb.pid" \
        > "$here/mariadb/server.log" 2>&1 &
    [ "$(id -u)" = 0 ] && chown -R postgres "$here/postgres"
    asPostgres "$pgbin/initdb" -D "$here/postgres/data" -U postgres --auth=trust > "$here/postgres/install.log" 2>&1 || exit 1
    asPostgres "$pgbin/pg_ctl" -D "$here/postgres/data" -l "$here/postgres/server.log" -w \
        -o "-p 5433 -h 127.0.0.1 -k $here/postgres" start > /dev/null || exit 1
    for i in $(seq 1 60); do
        mariadb --no-defaults -h 127.0.0.1 -P 3307 -u root -e "CREATE DATABASE IF NOT EXISTS parts_test" 2> /dev/null && break
        sleep 1
    done
    psql -h 127.0.0.1 -p 5433 -U postgres -qc "CREATE DATABASE myob_test" > /dev/null || exit 1
    quoteplus="$(dirname "$0")/../stubs/QuotePlus"
    mariadb --no-defaults -h 127.0.0.1 -P 3307 -u root -e "CREATE DATABASE quoteplus;
        CREATE USER Master@localhost IDENTIFIED BY 'DB_PASSWORD_PLACEHOLDER'; GRANT ALL ON quoteplus.* TO Master@localhost;" || exit 1
    mariadb --no-defaults -h 127.0.0.1 -P 3307 -u root quoteplus < "$quoteplus/schema.sql" || exit 1
    for rows in "$quoteplus"/*.tsv; do
        mariadb --no-defaults --local-infile=1 -h 127.0.0.1 -P 3307 -u root quoteplus \
            -e "LOAD DATA LOCAL INFILE '$rows' INTO TABLE \`$(basename "$rows" .tsv)\` IGNORE 1 LINES" || exit 1
    done
    mkdir -p "$here/ftp/root"
    /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 2121 -w -d "$here/ftp/root" -u parts -P parts > "$here/ftp/server.log" 2>&1 &
    echo $! > "$here/ftp/ftp.pid"
    ;;
stop)
    [ -f "$here/mariadb/mariadb.pid" ] && kill "$(cat "$here/mariadb/mariadb.pid")" 2> /dev/null
    [ -f "$here/ftp/ftp.pid" ] && kill "$(cat "$here/ftp/ftp.pid")" 2> /dev/null
    [ -d "$here/postgres/data" ] && asPostgres "$pgbin/pg_ctl" -D "$here/postgres/data" -m fast stop > /dev/null 2>&1
    true
    ;;
esac
