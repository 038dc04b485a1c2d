#!/usr/bin/env bash
# Builds everything and runs all tests. Installs the Debian packages it needs when they are missing.
set -euo pipefail
cd "$(dirname "$0")"
need=""
for p in mono-complete libgdiplus xvfb xauth fonts-lato socat gcc; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $need >/dev/null
fi
dotnet build Calvoro.CB.SDT.sln -nologo -clp:ErrorsOnly
# The serial-line stand-in: answers the modem-line ioctls that a pty refuses (see stubs/ttyshim.c).
gcc -shared -fPIC -O2 -o bin/ttyshim.so stubs/ttyshim.c -ldl
# Serial links left by an earlier run that ended abruptly would be scanned as ports.
find /dev -maxdepth 1 -name "ttyUSB*" -xtype l -delete 2>/dev/null || true
pkgs=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
export MONO_IOMAP=all
status=0
# The links and Context are static singletons, so each test class runs in a process of its own, in that process's own
# domain (-noappdomain): unloading a test domain aborts Mono's timer thread, and an abort that lands in its sort is an
# unhandled exception during the unload, which kills the runner after the tests passed. A class still running
# after 10 minutes (a hang) prints its threads (SIGQUIT), is stopped and fails. Xvfb runs with -noreset: Mono connects
# to the display, disconnects and connects again, and a server resetting after its last client left now and then refused
# that second connection ("Could not open display").
# Only classes that hold tests: the class declared last before each [Fact] or [Theory] (not fixtures or helpers).
classes=$(for f in $(grep -rl '\[Fact\]\|\[Theory\]' tests --include=*.cs); do
  grep -oP '^\s*(public |internal )?(sealed )?class \K\w+(?=\s*(:|$))|\[(Fact|Theory)\b' "$f" | awk '/^\[/ {print c; next} {c=$0}'; done | sort -u)
run_class() {
  LD_PRELOAD="$PWD/bin/ttyshim.so" xvfb-run -a -s "-screen 0 1280x1024x24 -noreset" timeout -s QUIT -k 60 600 mono "$pkgs/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
    tests/bin/Calvoro.Tests.dll -noshadow -noappdomain -nologo -class "Calvoro.Tests.$1" -xml "tests/bin/results-$1.xml" "${@:2}"
}
# A stopped class leaves its simulated box running.
clean_up() { pkill -f ControlBoxSim || true; pkill socat || true; find /dev -maxdepth 1 -name "ttyUSB*" -xtype l -delete 2>/dev/null || true; }
rm -f tests/bin/results-*.xml
for c in $classes; do
  rc=0; run_class "$c" "$@" || rc=$?
  if [ $rc -eq 124 ] || [ $rc -eq 137 ]; then
    echo "timed out: $c"
  fi
  [ $rc -eq 0 ] || { status=1; echo "failed: $c"; clean_up; }
done
cat tests/bin/results-*.xml 2>/dev/null | sed -n 's/.*<assembly [^>]*passed="\([0-9]*\)" failed="\([0-9]*\)".*/\1 \2/p' |
  awk '{p+=$1; f+=$2} END {print p+0 " passed, " f+0 " failed"}'
exit $status
