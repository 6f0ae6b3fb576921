#!/usr/bin/env bash
# Starts the site on 127.0.0.1 after `dotnet build`: the SQL Server stand-in (stubs/SqlServer),
# the mail server (aiosmtpd, writing each mail into a Maildir), mono-fastcgi-server4 and nginx.
# Ports and folders may be set from the environment; Ctrl-C or SIGTERM stops them all.
set -eu
kok=$(cd "$(dirname "$0")/.." && pwd)
web="$kok/MutabakatCevap/src"
WEB_PORT=${WEB_PORT:-8080} FCGI_PORT=${FCGI_PORT:-9000} SQL_PORT=${SQL_PORT:-14330} SMTP_PORT=${SMTP_PORT:-2525}
CALISMA=${CALISMA:-$kok/.run}
VERI=${VERI:-$CALISMA/veri}
POSTA=${POSTA:-$CALISMA/posta}
mkdir -p "$CALISMA" "$VERI"
prm() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$web/Web.config"; }

trap 'kill $(jobs -p) 2>/dev/null' EXIT
trap 'exit 143' TERM INT
mono "$kok/stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe" "$SQL_PORT" "$VERI" "$(prm prm1)" "$(prm prm2)" &
/usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SMTP_PORT" -c aiosmtpd.handlers.Mailbox "$POSTA" &
fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:"$FCGI_PORT" &
sed -e "s#@WEB_PORT@#$WEB_PORT#; s#@FCGI_PORT@#$FCGI_PORT#; s#@WEB@#$web#" "$kok/deploy/nginx.conf" > "$CALISMA/nginx.conf"
nginx -p "$CALISMA" -c "$CALISMA/nginx.conf" -e stderr &
echo "Site: http://127.0.0.1:$WEB_PORT/  database: 127.0.0.1,$SQL_PORT ($VERI)  mail: 127.0.0.1:$SMTP_PORT ($POSTA)"
wait
