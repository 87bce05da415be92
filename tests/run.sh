#!/usr/bin/env bash
#builds the loader and the AsusSwitcher stand-in into out/, then runs one test per job of the loader
cd "$(dirname "$0")/.." || exit 1
dotnet build src/AsusSwitcherLoader/AsusSwitcherLoader/AsusSwitcherLoader.csproj -o out || exit 1
dotnet build stubs/AsusSwitcher/AsusSwitcher.csproj -o out || exit 1
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT

#--boot: the first start gets --boot, the starts after a close get no argument
test_boot_then_restart()
{
    timeout 8 out/AsusSwitcherLoader --boot </dev/null >"$tmp/boot"
    [ "$(head -n 1 "$tmp/boot")" = "AsusSwitcher started --boot" ] && sed 1d "$tmp/boot" | grep -qx "AsusSwitcher started"
}

#--install passes --boot too
test_install_passes_boot()
{
    timeout 4 out/AsusSwitcherLoader --install </dev/null >"$tmp/install"
    [ "$(head -n 1 "$tmp/install")" = "AsusSwitcher started --boot" ]
}

#a second loader exits at once with 2 and starts nothing
test_second_loader_exits()
{
    out/AsusSwitcherLoader </dev/null >/dev/null &
    local first=$!
    sleep 1
    timeout 5 out/AsusSwitcherLoader </dev/null >"$tmp/second"
    local code=$?
    kill $first; wait $first
    [ $code = 2 ] && [ ! -s "$tmp/second" ]
}

#an AsusSwitcher already running is killed; left alone it would exit with 0 when its input closes
test_running_switcher_closed()
{
    mkfifo "$tmp/in"
    out/AsusSwitcher.exe x <"$tmp/in" >"$tmp/old" &
    local old=$!
    exec 3>"$tmp/in"
    timeout 10 bash -c "until [ -s '$tmp/old' ]; do sleep 0.1; done"
    timeout 3 out/AsusSwitcherLoader </dev/null >/dev/null
    exec 3>&-
    wait $old
    [ $? = 137 ]
}

#without AsusSwitcher.exe beside it the loader says so and exits with 1
test_missing_switcher()
{
    mkdir "$tmp/alone" && cp out/AsusSwitcherLoader* "$tmp/alone/"
    local said
    said=$(timeout 5 "$tmp/alone/AsusSwitcherLoader" </dev/null)
    local code=$?
    [ $code = 1 ] && [ "$said" = "Can't find AsusSwitcher ?" ]
}

passed=0
failed=0
for test in test_boot_then_restart test_install_passes_boot test_second_loader_exits test_running_switcher_closed test_missing_switcher
do
    if $test
    then
        passed=$((passed + 1))
    else
        failed=$((failed + 1))
        echo "FAILED: $test"
    fi
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
