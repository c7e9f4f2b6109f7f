#!/usr/bin/env bash
# Runs VME here, after the README's build, against a stand-in Windows laid out in run/:
#   ./start.sh install                        opens the installer ("./start.sh install u" uninstalls)
#   ./start.sh server [port] [Y|N] [encport]  the VME server stand-in (5050, live stream Y, 8080)
#   ./start.sh addin [media file] [extender]  Media Center's stand-in launches the installed add-in
set -e
cd "$(dirname "$0")"
sRun="$PWD/run"
export MONO_IOMAP=all windir="$sRun/Windows" MONO_REGISTRY_PATH="$sRun/registry"

# %windir%\eHome with the stand-ins for Media Center and its registration tool; the code also
# looks in \ehome
mkdir -p "$windir/eHome" "$sRun/Shared Documents"
ln -sfn eHome "$windir/ehome"
cp stubs/RegisterMCEApp/bin/Debug/net48/RegisterMCEApp.exe stubs/ehshell/bin/Debug/net48/ehshell.exe stubs/ehshell/bin/Debug/net48/Microsoft.MediaCenter.dll "$windir/eHome/"

# HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\Shell Folders: "Common Documents"
sKey="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows/currentversion/explorer/shell folders"
mkdir -p "$sKey"
printf '<values>\n<value name="Common Documents"\ntype="string">%s</value>\n</values>\n' "$sRun/Shared Documents" > "$sKey/values.xml"

case "$1" in
	install)
		shift
		exec mono VMEInstallAddin/bin/Debug/net48/VMEInstallAddin.exe "$@"
		;;
	server)
		shift
		exec mono stubs/VMEServer/bin/Debug/net48/VMEServer.exe "$@"
		;;
	addin)
		shift
		exec mono "$windir/eHome/ehshell.exe" VMEInstallAddin/bin/Debug/net48/vme1.mcl "$@"
		;;
	*)
		echo "usage: $0 install [u] | server [port] [Y|N] [encoding port] | addin [media file] [extender]" >&2
		exit 1
		;;
esac
