#!/usr/bin/env bash
# Stand-in for the installer and the sign-in: writes the registry values that installing and
# signing in leave on a machine (HKLM\SOFTWARE\syvaRia\iGO360), with names upper-cased as
# ReadRegKey asks for them, each replacing the value of that name in any other case, as Windows
# does. Values given as NAME=enc:TEXT are stored through CommonFunctions.EncryptQueryString, and
# NAME=fac:TEXT as Encryption.Decrypt reads them back under FACILITYKEY (the key this run chooses,
# or $FACILITY_KEY; encrypted by the back-end stand-in's ForFacility, so build Program.sln first);
# NAME=VALUE arguments add to or replace the defaults.
# Usage: stubs/settings.sh [INSTALL_DIR] [NAME=VALUE ...]   (run as root)
set -euo pipefail
dir=${1:-$(dirname "$0")/../install}; shift || true
port=${BACKEND_PORT:-8733}
facilitykey=${FACILITY_KEY:-$(head -c 24 /dev/urandom | base64)}
values=(
  MODE=Local
  WCFURL=http://127.0.0.1:$port/Utility/scanner.svc
  INSTANCENAME=riverside
  CLUBNUM=1001
  CLUBNAME="Riverside Fitness"
  SECRETKEY=enc:riverside-secret
  RTOKEN=enc:riverside-refresh
  USER=enc:desk@riverside.example
  CLUBCASHDRAWERID=enc:7
  CASHDRAWERNAME="Front desk"
  IP=127.0.0.1
  PORT=8080
  RECEIPTPRINTER=0
  RECEIPTCOPIES=1
  FINGERPRINTREADER=0
  IGO360FOLDER=iGo360
  FACILITYKEY=$facilitykey
  FACILITYID=fac:F-1001
  FACILITYCODE=fac:AUTH-1001
  "$@"
)
code='var k = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).CreateSubKey(SharedLibrary.Setting.RegistryPath);
  Action<string, string> set = (n, v) => { foreach (var o in k.GetValueNames()) if (string.Equals(o, n, StringComparison.OrdinalIgnoreCase)) k.DeleteValue(o); k.SetValue(n, v); };'
for v in "${values[@]}"; do
  name=${v%%=*}; value=${v#*=}
  value=${value//\\/\\\\}; value=${value//\"/\\\"}
  if [[ $value == fac:* ]]; then
    code+="set(\"${name^^}\", BackEnd.Program.ForFacility(\"${value#fac:}\"));"
  elif [[ $value == enc:* ]]; then
    code+="set(\"${name^^}\", SharedLibrary.CommonFunctions.EncryptQueryString(\"${value#enc:}\"));"
  else
    code+="set(\"${name^^}\", \"$value\");"
  fi
done
csharp -r:"$dir/SharedLibrary.dll" -r:"$(dirname "$0")/BackEnd/bin/Debug/BackEnd.exe" -e "$code k.Close();"
echo "settings written for club $(grep -o 'CLUBNUM=[^ ]*' <<<"${values[*]}" | tail -1)"
