#!/bin/bash
# Builds the whole solution and runs the tests under Mono, with Xvfb and the stand-in servers.
# Prints "N passed, N failed" alone on a line; exits non-zero when the build breaks or a test fails.
cd "$(dirname "$0")"
ROOT="$(pwd)"
dotnet build Renterix.slnx -nologo -v q || { echo "0 passed, 1 failed"; exit 1; }
export XDG_CONFIG_HOME="$(mktemp -d)"
RESULTS="$(mktemp -d)"
xvfb-run -a "$ROOT/stubs/with-standins.sh" dotnet test tests/Tests.csproj --no-build -nologo \
  --logger "trx;LogFileName=$RESULTS/tests.trx" 2>&1 | tee "$RESULTS/out.txt"
STATUS=${PIPESTATUS[0]}
python3 - "$RESULTS/tests.trx" <<'PY'
import re, sys
try:
    text = open(sys.argv[1]).read()
    counters = re.search(r'<Counters [^>]*', text).group(0)
    passed = int(re.search(r'passed="(\d+)"', counters).group(1))
    failed = int(re.search(r'failed="(\d+)"', counters).group(1))
except Exception:
    passed, failed = 0, 1
print("%d passed, %d failed" % (passed, failed))
PY
exit $STATUS
