#!/bin/bash
# Stand-in for the product's installer: lays out an installed product under ROOT from the build
# output (src/bin/Debug/net48, or $BUILD), with the given appSettings changed in the program's
# config, and writes ROOT/env, the exports that point the program at it all.
# Usage: stubs/install.sh ROOT [Key=Value ...]
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
root=$(mkdir -p "$1" && cd "$1" && pwd)
shift
build=${BUILD:-$stubs/../src/bin/Debug/net48}
guid=6f1c2a4e-0b7d-4c5e-9a3f-2d8e1b7c4a90
home=$root/home tmp=$root/tmp install=$root/install data=$root/data gm=$root/gamemanager
uninstall=$root/registry/LocalMachine/software/microsoft/windows/currentversion/uninstall

mkdir -p "$root/bin" "$root/lib" "$root/services" "$tmp" "$home/Desktop" "$home/.local/share/BrilaLix" \
    "$install" "$data/Android" "$data/UserData/Gadget" "$gm" "$root/windows/TcDtMainWindowClass"
gcc -shared -fPIC -o "$root/lib/libuser32.so" "$stubs/user32.c"
gcc -shared -fPIC -o "$root/lib/libgdi32.so" "$stubs/gdi32.c"
cp "$stubs/sc.exe" "$root/bin/"

# The program, its config with the given settings, the logo and the tag.
cp "$build/BrilaLixUninstaller.exe" "$build/BrilaLixUninstaller.exe.config" "$build/ProductLogo.png" "$install/"
for setting in "$@"; do
    sed -i "s|key=\"${setting%%=*}\" value=\"[^\"]*\"|key=\"${setting%%=*}\" value=\"${setting#*=}\"|" \
        "$install/BrilaLixUninstaller.exe.config"
done
echo brilalix > "$install/tag.txt"

# The user's data and what the product leaves on the desktop, in local app data and in temp.
echo apps > "$data/Android/Data.vdi"
echo gadget > "$data/UserData/Gadget/gadget.json"
echo gm > "$gm/GameManager.exe"
touch "$home/Desktop/BrilaLix App Player.lnk" "$home/Desktop/Library.lnk" "$home/.local/share/BrilaLix/cache"
echo $guid > "$tmp/BrilaLixUserId.txt"

# Registry keys, in Mono's registry files.
key() {
    local folder=$1
    shift
    mkdir -p "$folder"
    { echo '<values>'
      for value in "$@"; do echo "<value name=\"${value%%=*}\" type=\"string\">${value#*=}</value>"; done
      echo '</values>'; } > "$folder/values.xml"
}
key "$root/registry/LocalMachine/software/brilalix" InstallDir="$install" DataDir="$data" GMInstallDir="$gm" UserGuid=$guid
key "$home/.mono/registry/CurrentUser/software/brilalix" Version=2.5.83.6332
key "$uninstall/brilalix app player" "DisplayName=BrilaLix App Player"
key "$uninstall/{5b0e3f1c-7a52-4d0e-8c61-1f2a9e4b7d33}" "DisplayName=BrilaLix App Player"
key "$uninstall/{0a9d7c2e-3f14-4b6a-9e58-6c1d2b3a4f55}" "DisplayName=Another Product"

# Two running services, a running product process and the parent window of tc_dt.
echo RUNNING > "$root/services/BrilaLixDrv"
echo RUNNING > "$root/services/BrilaLixSvc"
cp /bin/sleep "$root/bin/HD-Agent"
setsid bash -c '"$0" 600; :' "$root/bin/HD-Agent" < /dev/null > /dev/null 2>&1 &
touch "$root/windows/TcDtMainWindowClass/TC Desktop"

# Mono maps gdi32.dll to libgdiplus, which has no GetDeviceCaps: send that one to the stand-in.
echo '<configuration><dllmap dll="gdi32.dll"><dllentry dll="libgdi32.so" name="GetDeviceCaps" target="GetDeviceCaps"/></dllmap></configuration>' \
    > "$home/.mono/config"

cat > "$root/env" <<END
export MONO_REGISTRY_PATH="$root/registry" HOME="$home" TMPDIR="$tmp" STUB_SERVICES="$root/services"
export STUB_WINDOWS="$root/windows" PATH="$root/bin:\$PATH" LD_LIBRARY_PATH="$root/lib"
END
