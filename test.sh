#!/bin/bash
# Builds, serves both sites in the background, runs the tests against them, then stops the server.
cd "$(dirname "$0")"
export PORT="${PORT:-8080}"
export BASE_URL="http://127.0.0.1:$PORT"
dotnet build tests -nologo -v q -clp:ErrorsOnly || exit 1

mkdir -p .run
./serve.sh > .run/serve.log 2>&1 &
SERVE=$!
for i in $(seq 1 120); do
	curl -sf -o /dev/null "$BASE_URL/RWC2/Default.aspx" && break
	if ! kill -0 $SERVE 2>/dev/null || [ $i = 120 ]; then
		cat .run/serve.log .run/fastcgi.log .run/error.log 2>/dev/null
		echo "The server did not answer"
		kill $SERVE 2>/dev/null
		exit 1
	fi
	sleep 1
done

dotnet test tests --no-build -nologo
STATUS=$?
kill $SERVE
wait $SERVE
exit $STATUS
