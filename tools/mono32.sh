#!/usr/bin/env bash
# Runs a program under a 32-bit Mono (IntPtr.Size 4), setting that Mono up first on a machine
# that lacks it, by the recipe of shared/NOTES.md. Usage: tools/mono32.sh Program.exe args...
set -euo pipefail
top=$(cd "$(dirname "$0")/.." && pwd)

apt_install() {
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends "$@" >&2
}

# setup ARCH: the 64-bit Mono's class libraries, then ARCH's runtime unpacked into .mono32/ARCH.
setup() {
    local arch=$1
    R="$top/.mono32/$arch"
    [ -x "$R/usr/bin/mono-sgen" ] && [ -f "$R/config" ] && return
    if [ ! -f /etc/mono/config ] || [ ! -f /usr/lib/mono/4.5/mscorlib.dll ]; then
        apt-get update >&2
        apt_install mono-devel
    fi
    dpkg --print-foreign-architectures | grep -qx "$arch" || dpkg --add-architecture "$arch"
    apt-get update >&2
    apt_install "libc6:$arch" "libgcc-s1:$arch" "zlib1g:$arch" "libgssapi-krb5-2:$arch"
    local tmp
    tmp=$(mktemp -d)
    (cd "$tmp" && apt-get download "mono-runtime-sgen:$arch" "mono-runtime-common:$arch" >&2)
    rm -rf "$R" && mkdir -p "$R"
    for deb in "$tmp"/*.deb; do dpkg -x "$deb" "$R"; done
    rm -rf "$tmp"
    sed "s|\$mono_libdir/libmono-native.so|$R/usr/lib/libmono-native.so.0|" /etc/mono/config > "$R/config.new"
    mv "$R/config.new" "$R/config"
}

case "$(uname -m)" in
    x86_64|i?86)
        setup i386
        run=("$R/usr/bin/mono-sgen" --config "$R/config") ;;
    aarch64|arm64)
        setup armhf
        run=("$R/usr/bin/mono-sgen" --config "$R/config")
        # A CPU that cannot run armhf programs runs the i386 Mono under qemu-user.
        if ! "${run[@]}" --version >/dev/null 2>&1; then
            command -v qemu-i386 >/dev/null || { apt-get update >&2; apt_install qemu-user; }
            setup i386
            run=(qemu-i386 -L / "$R/usr/bin/mono-sgen" --config "$R/config")
        fi ;;
    *) echo "mono32: no 32-bit Mono recipe for $(uname -m)" >&2; exit 1 ;;
esac
exec "${run[@]}" "$@"
