#!/usr/bin/env bash
# Runs VME here, after the README's build, against a stand-in Windows laid out in run/:
#   ./start.sh install        opens the installer ("./start.sh install u" uninstalls)
set -e
cd "$(dirname "$0")"
sRun="$PWD/run"
export MONO_IOMAP=all windir="$sRun/Windows" MONO_REGISTRY_PATH="$sRun/registry"

# %windir%\eHome with Media Center's registration tool; the code also looks in \ehome
mkdir -p "$windir/eHome" "$sRun/Shared Documents"
ln -sfn eHome "$windir/ehome"
cp stubs/RegisterMCEApp/bin/Debug/net48/RegisterMCEApp.exe "$windir/eHome/"
# Media Center is detected by ehshell.exe: an empty placeholder
[ -e "$windir/eHome/ehshell.exe" ] || : > "$windir/eHome/ehshell.exe"

# HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\explorer\Shell Folders: "Common Documents"
sKey="$MONO_REGISTRY_PATH/LocalMachine/software/microsoft/windows/currentversion/explorer/shell folders"
mkdir -p "$sKey"
printf '<values>\n<value name="Common Documents"\ntype="string">%s</value>\n</values>\n' "$sRun/Shared Documents" > "$sKey/values.xml"

case "$1" in
	install)
		shift
		exec mono 002_VMEInstallAddin/bin/Debug/net48/VMEInstallAddin.exe "$@"
		;;
	*)
		echo "usage: $0 install [u]" >&2
		exit 1
		;;
esac
