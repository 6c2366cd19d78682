#!/usr/bin/env bash
# Builds and starts the POS service against its two stand-ins: the SQL Server stand-in, loaded with the service's
# schema and the data scripts given here, and the reporting endpoint stand-in, which runs in front: type a request
# a line (such as mgr$RS) and read the service's reply. Ctrl-D or Ctrl-C ends it, and what it started with it.
# Usage: ./start.sh [data.sql ...]    Ports: SQL_PORT (default 14330), REPORT_PORT (default 5080).
set -euo pipefail
cd "$(dirname "$0")"
# The service writes dates as dd/MM/yyyy and reads them back with Convert.ToDateTime: it needs a day-first culture.
export LANG=en_GB.UTF-8
sql_port=${SQL_PORT:-14330}
report_port=${REPORT_PORT:-5080}
dotnet build PosService.slnx -nologo -v quiet
out=src/bin/Debug/net10.0

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$sql_port" src/Database/schema.sql "$@" &
pids+=($!)
# The service starts once the report stand-in listens; its console goes to service.log beside it.
(
  until (exec 3<>"/dev/tcp/127.0.0.1/$report_port") 2>/dev/null; do sleep 0.2; done
  cd "$out"
  ConnectionStrings__conn="Server=127.0.0.1,$sql_port;User ID=sa;Password=stub" \
  ReportUrl="http://127.0.0.1:$report_port/api/Response" \
  exec dotnet PosService.dll > service.log 2>&1
) &
pids+=($!)
dotnet stubs/ReportServer/bin/Debug/net10.0/ReportServer.dll "$report_port"
