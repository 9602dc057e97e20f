#!/usr/bin/env bash
# Builds every part and runs all tests under mono; the last line reads "N passed, N failed".
set -u
cd "$(dirname "$0")/.."

if ! dotnet build Parts.sln -nologo -v q; then
    echo "0 passed, 1 failed"
    exit 1
fi

bash tests/services.sh start || { echo "0 passed, 1 failed"; exit 1; }
trap "bash $PWD/tests/services.sh stop" EXIT

# psqlodbc reaches the test PostgreSQL through libpq's settings; the QuotePlus data source is
# defined in stubs/QuotePlus/odbc.ini
export PGHOST=127.0.0.1 PGPORT=5433 ODBCINI="$PWD/stubs/QuotePlus/odbc.ini"
# IxsaDex's packages build paths with backslashes
export MONO_IOMAP=all

# the folders that tests copy programs into
rm -rf "${TMPDIR:-/tmp}/parts-tests"

cd tests/bin/Debug
# the window tests run on a virtual display
xvfb-run -a mono xunit.console.exe Tests.dll -noappdomain -parallel none > xunit.log 2>&1
status=$?
cat xunit.log

summary=$(grep -o "Total: [0-9]*, Errors: [0-9]*, Failed: [0-9]*, Skipped: [0-9]*" xunit.log | tail -n 1)
read -r total errors failed skipped <<< "$(echo "$summary" | tr -dc '0-9 ' | tr -s ' ')"
if [ -z "${total:-}" ]; then
    echo "0 passed, 1 failed"
    exit 1
fi
echo "$((total - errors - failed - skipped)) passed, $((failed + errors)) failed"
exit $status
