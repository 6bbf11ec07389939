#!/bin/bash
# Builds both web sites, then serves them under Mono (fastcgi-mono-server4) behind nginx
# on http://127.0.0.1:$PORT until Ctrl-C.
set -e
cd "$(dirname "$0")"
ROOT="$PWD"
PORT="${PORT:-8080}"
RUN="$ROOT/.run"

dotnet build RichWebClientDemo/RichWebClientDemo.csproj -nologo -v q -clp:ErrorsOnly
dotnet build RWC2/RWC2.csproj -nologo -v q -clp:ErrorsOnly

mkdir -p "$RUN"
rm -f "$RUN/fastcgi.sock"
sed -e "s|@PORT@|$PORT|" -e "s|@RUN@|$RUN|" nginx.conf > "$RUN/nginx.conf"

# The socket is open to all users: nginx's worker runs as nobody when started by root.
(umask 000; exec fastcgi-mono-server4 --socket="unix:$RUN/fastcgi.sock" \
	--applications="/LorbeRio:$ROOT/RichWebClientDemo/,/RWC2:$ROOT/RWC2/") > "$RUN/fastcgi.log" 2>&1 &
FASTCGI=$!
nginx -p "$RUN" -c "$RUN/nginx.conf" &
NGINX=$!
trap 'kill $FASTCGI $NGINX 2>/dev/null; wait' EXIT
trap 'exit 0' INT TERM

echo "Serving http://127.0.0.1:$PORT/LorbeRio/RichWebClientDemo.aspx"
echo "        http://127.0.0.1:$PORT/RWC2/Default.aspx"
wait
