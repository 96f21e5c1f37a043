#!/usr/bin/env bash
# Installs and starts what the build, the tests and the programs need; safe to run again.
set -euo pipefail
stubs=$(cd "$(dirname "$0")" && pwd)

packages="mono-devel mono-csharp-shell cups printer-driver-cups-pdf poppler-utils ghostscript
  libreoffice-impress-nogui xvfb x11-utils gcc libx11-dev libxres-dev"
if ! dpkg -s $packages >/dev/null 2>&1; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $packages
fi

# CUPS, with the PDF printer FenviViaPDF writing each job into /var/spool/FenviViaPDF
lpstat -r | grep -q "is running" || cupsd
until lpstat -r | grep -q "is running"; do sleep 1; done
mkdir -p /var/spool/FenviViaPDF
echo "Out /var/spool/FenviViaPDF" > /etc/cups/cups-pdf-FenviViaPDF.conf
lpadmin -p FenviViaPDF -E -v cups-pdf:/FenviViaPDF -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd \
  -o pdftops-renderer-default=pdftocairo 2>/dev/null

# The X display :99, where the programs look for windows
xdpyinfo -display :99 >/dev/null 2>&1 || (Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &)
until xdpyinfo -display :99 >/dev/null 2>&1; do sleep 1; done

# What the installers would record: the FenviVia install folder (64-bit Windows, as PROCESSOR_ARCHITECTURE=AMD64
# says; its converter, hipdfctrl, is built into stubs/hipdfctrl/FenviVia) and the Office file types.
csharp -e 'Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\FENVIVIA\FenviViaCreatorServer", "INSTALL_DIR", "'"$stubs"'/hipdfctrl/FenviVia/FenviViaCreatorServer");
  Microsoft.Win32.Registry.SetValue(@"HKEY_CLASSES_ROOT\.doc", "Content Type", "application/msword");
  Microsoft.Win32.Registry.SetValue(@"HKEY_CLASSES_ROOT\.ppt", "Content Type", "application/vnd.ms-powerpoint");'
