#!/bin/bash
# The test command. It builds the library, the tests and the example, starts the stand-ins the
# tests use and stops them again afterwards:
# - COM3 to COM7: socat pseudo-terminal pairs, the library's end in the tests' folder beside the
#   device end COMn.device, with the ioctl shim of stubs/serial loaded through LD_PRELOAD;
# - an X display (Xvfb with openbox) for SendKeys, when none is set;
# - cupsd, when it is not running, with the raw queue Receipt for System.Drawing.Printing.
set -e
cd "$(dirname "$0")/.."
work=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null; rm -rf "$work"' EXIT

dotnet build example -nologo -v q
dotnet build tests/Retail.Device.Tests -nologo -v q
gcc -shared -fPIC -o "$work/ptyshim.so" stubs/serial/ptyshim.c -ldl

bin=tests/Retail.Device.Tests/bin/Debug/net48
for port in COM3 COM4 COM5 COM6 COM7; do
    socat pty,raw,echo=0,link=$bin/$port pty,raw,echo=0,link=$bin/$port.device &
    pids+=($!)
done

if [ -z "$DISPLAY" ]; then
    display=99
    while [ -e /tmp/.X$display-lock ]; do display=$((display + 1)); done
    Xvfb :$display -screen 0 1024x768x24 -nolisten tcp &
    pids+=($!)
    export DISPLAY=:$display
    sleep 1
    openbox &
    pids+=($!)
fi
# There is no input method on this display; Mono's XIM support makes typed keys go astray.
export MONO_WINFORMS_XIM_STYLE=disabled

if ! lpstat -r 2>/dev/null | grep -q "is running"; then
    cupsd -f &
    pids+=($!)
    for i in $(seq 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.1; done
fi
lpadmin -p Receipt -E -v file:///dev/null

for port in COM3 COM4 COM5 COM6 COM7; do
    for i in $(seq 50); do [ -e $bin/$port.device ] && break; sleep 0.1; done
done

set +e
set -o pipefail
LD_PRELOAD="$work/ptyshim.so" dotnet test tests/Retail.Device.Tests --no-build -nologo | tee "$work/test.log"
status=$?
summary=$(grep -E "^(Passed|Failed)!" "$work/test.log" | tail -1)
passed=$(echo "$summary" | sed -nE 's/.*Passed: *([0-9]+).*/\1/p')
failed=$(echo "$summary" | sed -nE 's/.*Failed: *([0-9]+).*/\1/p')
echo "${passed:-0} passed, ${failed:-0} failed"
exit $status
