#!/bin/bash
# Builds the program and its tests, starts the program with the ERP/WMS stand-in and a mail receiver,
# runs the tests against them, stops them, and prints "N passed, N failed".
cd "$(dirname "$0")"
set -o pipefail
dotnet build AlviZo.Web/AlviZo.Web.csproj -nologo -v q || exit 1
dotnet build tests/AlviZo.Tests/AlviZo.Tests.csproj -nologo -v q || exit 1
./start.sh stop
python3 stubs/erp_wms_standin.py 8091 > /tmp/alvizo-standin.log 2>&1 &
STANDIN=$!
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 > /tmp/alvizo-mail.log 2>&1 &
MAIL=$!
./start.sh || { kill $STANDIN $MAIL; exit 1; }
dotnet test tests/AlviZo.Tests/AlviZo.Tests.csproj --no-build -nologo 2>&1 | tee /tmp/alvizo-test.log
RC=$?
./start.sh stop
kill $STANDIN $MAIL 2>/dev/null
LINE=$(grep -E 'Failed: +[0-9]+, Passed: +[0-9]+' /tmp/alvizo-test.log | tail -1)
PASSED=$(echo "$LINE" | sed -E 's/.*Passed: +([0-9]+).*/\1/')
FAILED=$(echo "$LINE" | sed -E 's/.*Failed: +([0-9]+).*/\1/')
echo "${PASSED:-0} passed, ${FAILED:-0} failed"
[ -n "$LINE" ] && exit $RC || exit 1
