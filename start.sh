#!/usr/bin/env bash
# The start command: builds, lays out the workflow repository with the example pack, starts the SqlServer and
# Gateway stand-ins on loopback ports and runs the host service in this console. Ctrl+C stops the service, then the stand-ins.
# Ports and RepositoryPath come from Workflow.Hosting.Service/App.config (copied as Workflow.Hosting.Service.exe.config).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Workflow.Hosting.Service/Workflow.Hosting.Service.csproj -nologo -v:q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v:q

config=build/Workflow.Hosting.Service/Workflow.Hosting.Service.exe.config
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$config"; }
repository=$(setting RepositoryPath)
[[ "$repository" = /* ]] || repository=build/Workflow.Hosting.Service/$repository
sql_port=$(sed -n 's/.*Data Source=127\.0\.0\.1,\([0-9]*\).*/\1/p' "$config")

# The repository: the example pack (packs already there are kept); every pack folder gets the agent assemblies
# (WorkflowPack.AssemblyPath = the xamlx folder = the agent AppDomain's base).
mkdir -p "$repository" build/run
cp -r example/. "$repository/"
find "$repository" -name '*.xamlx' -printf '%h\n' | sort -u | while read -r pack; do
  cp build/Workflow.Common.Activities/*.dll build/Workflow.Common.Activities/*.exe "$pack/"
done

# Each stand-in in a session of its own (Ctrl+C reaches only the service), its output prefixed with its name.
pids=()
stand_in() {
  setsid bash -c '"$@" 2>&1 | sed -u "s/^/[$0] /"' "$@" &
  pids+=($!)
}
stop_stand_ins() { for pid in "${pids[@]}"; do kill -- "-$pid" 2>/dev/null || true; done; }
trap stop_stand_ins EXIT
stand_in sqlserver mono build/SqlServer/SqlServer.exe "$sql_port" build/run
stand_in gateway mono build/Gateway/Gateway.exe "$(setting GatewayServicePort)"

mono build/Workflow.Hosting.Service/Workflow.Hosting.Service.exe
