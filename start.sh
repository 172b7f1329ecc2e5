#!/usr/bin/env bash
# Starts the program under Mono with the stand-ins of stubs/ (licence server and SAT status
# service) on 127.0.0.1, pointed at them through Xml_report.local.config next to the .exe.
# With no display it runs under xvfb-run.
set -eu
cd "$(dirname "$0")"
dotnet build -v q -nologo Xml_report.slnx >/dev/null
app=src/bin/Debug/net48
mono stubs/bin/Debug/net48/Stubs.exe 18080 18081 &
stubs=$!
trap 'kill $stubs 2>/dev/null' EXIT
cat > $app/Xml_report.local.config <<CONFIG
<appSettings>
  <add key="LicenseApiUrl" value="http://127.0.0.1:18080/api/license" />
  <add key="SatConsultaCfdiUrl" value="http://127.0.0.1:18081/ConsultaCFDIService.svc" />
</appSettings>
CONFIG
export MONO_IOMAP=all
if [ -n "${DISPLAY:-}" ]; then mono $app/Xml_report.exe; else xvfb-run -a mono $app/Xml_report.exe; fi
