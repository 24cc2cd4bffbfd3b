# Starts and stops what the tests and the start commands need: MariaDB (with the databases and the
# user the tests use), the FTP server and the stand-in server. Sourced by scripts/test.sh, or run as
#   bash scripts/services.sh start|stop
# Each is started only when it is not up; stop_services stops what this shell started.
ROOT=${ROOT:-$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)}
RUN="$ROOT/.run"
STARTED=()

port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_port() { for _ in $(seq 1 120); do port_open "$1" && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; return 1; }

start_mariadb() {
  if ! mariadb -e 'SELECT 1' >/dev/null 2>&1; then
    (service mariadb start || /etc/init.d/mariadb start) >/dev/null
    STARTED+=(mariadb)
  fi
  # Two Melleno2 sites (Melleno2, Melleno2_B), the VarastoStore host database (VarastoHost), the tests' user.
  mariadb <<SQL
DROP DATABASE IF EXISTS Melleno2; CREATE DATABASE Melleno2 CHARACTER SET utf8mb4;
DROP DATABASE IF EXISTS Melleno2_B; CREATE DATABASE Melleno2_B CHARACTER SET utf8mb4;
DROP DATABASE IF EXISTS VarastoHost; CREATE DATABASE VarastoHost CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'melleno'@'localhost' IDENTIFIED BY 'melleno-db';
CREATE USER IF NOT EXISTS 'melleno'@'127.0.0.1' IDENTIFIED BY 'melleno-db';
GRANT ALL ON *.* TO 'melleno'@'localhost';
GRANT ALL ON *.* TO 'melleno'@'127.0.0.1';
SQL
  mariadb Melleno2 < "$ROOT/MelleNo2Klient/sql/melleno2.sql"
  mariadb Melleno2_B < "$ROOT/MelleNo2Klient/sql/melleno2.sql"
  mariadb VarastoHost < "$ROOT/stubs/varasto-host.sql"
}

start_ftp() {
  mkdir -p "$RUN/ftp/melleno"
  if ! port_open 21; then
    /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -w -u melleno -P melleno-ftp -d "$RUN/ftp" >"$RUN/ftp.log" 2>&1 &
    echo $! > "$RUN/ftp.pid"
    STARTED+=(ftp)
    wait_port 21
  fi
}

start_standin() {
  if ! port_open 8095; then
    (cd "$ROOT/stubs/StandInServer" && exec dotnet bin/Debug/net10.0/StandInServer.dll) >"$RUN/standin.log" 2>&1 &
    echo $! > "$RUN/standin.pid"
    STARTED+=(standin)
    wait_port 8095
  fi
}

start_services() {
  mkdir -p "$RUN"
  start_mariadb
  start_ftp
  start_standin
}

stop_services() {
  for s in "${STARTED[@]}"; do
    case $s in
      mariadb) (service mariadb stop || /etc/init.d/mariadb stop) >/dev/null 2>&1 ;;
      *) [ -f "$RUN/$s.pid" ] && kill "$(cat "$RUN/$s.pid")" 2>/dev/null; rm -f "$RUN/$s.pid" ;;
    esac
  done
  STARTED=()
}

if [ "${BASH_SOURCE[0]}" = "$0" ]; then
  case "${1:-}" in
    start) [ -f "$ROOT/stubs/StandInServer/bin/Debug/net10.0/StandInServer.dll" ] || dotnet build "$ROOT/Backend.sln" -nologo -v q
           start_services ;;
    stop) mariadb -e 'SELECT 1' >/dev/null 2>&1 && STARTED+=(mariadb); STARTED+=(ftp standin); stop_services ;;
    *) echo "usage: bash scripts/services.sh start|stop" >&2; exit 2 ;;
  esac
fi
