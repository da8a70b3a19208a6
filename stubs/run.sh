#!/usr/bin/env bash
# Stand-in for Windows sign-in: a throwaway Kerberos realm (Debian's MIT KDC on a loopback port)
# with a signed-in user and the service principals that SqlClient asks for, so that integrated
# security works under Mono. With --sql it also starts the SQL Server stand-in. Then it runs the
# command given, with the service manager stand-in listing MSSQL$SQLEXPRESS, and stops all after.
#   stubs/run.sh [--sql] command ...
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
realm=STANDIN.LOCAL
port=${STANDIN_KDC_PORT:-8788}
dir=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true; rm -rf "$dir"' EXIT

cat > "$dir/krb5.conf" <<EOF
[libdefaults]
  default_realm = $realm
  dns_lookup_kdc = false
  dns_lookup_realm = false
  dns_canonicalize_hostname = false
  rdns = false
[realms]
  $realm = {
    kdc = localhost:$port
  }
EOF
cat > "$dir/kdc.conf" <<EOF
[kdcdefaults]
  kdc_ports = $port
  kdc_tcp_ports = $port
[realms]
  $realm = {
    database_name = $dir/principal
    key_stash_file = $dir/stash
  }
EOF
export KRB5_CONFIG=$dir/krb5.conf KRB5_KDC_PROFILE=$dir/kdc.conf KRB5CCNAME=FILE:$dir/ccache
export STANDIN_SERVICES='MSSQL$SQLEXPRESS'
kdb5_util create -s -r $realm -P "$(head -c 12 /dev/urandom | base64)" >/dev/null
password=$(head -c 12 /dev/urandom | base64)
kadmin.local -q "addprinc -pw $password windowsuser" >/dev/null 2>&1
# SqlClient asks for MSSQLSvc/<host>:<port> or, for host\instance, MSSQLSvc/<host>:<instance>, in
# lower case; the SQL Server stand-in listens on loopback only.
for service in 1433 sqlexpress; do
  kadmin.local -q "addprinc -randkey MSSQLSvc/localhost:$service" >/dev/null 2>&1
done
krb5kdc -n -P "$dir/kdc.pid" 2>/dev/null &
pids+=($!)
for i in $(seq 50); do echo "$password" | kinit windowsuser >/dev/null 2>&1 && break; sleep 0.2; done
klist -s

if [ "${1:-}" = --sql ]; then
  shift
  mono "$here/SqlServer/bin/Debug/net48/SqlServer.StandIn.exe" &
  pids+=($!)
  sleep 1
fi
"$@"
