#!/usr/bin/env bash
# The start command: builds, lays out the workflow repository with the example pack, starts the SqlServer and
# Gateway stand-ins on loopback ports and runs the host service in this console. Ctrl+C stops the service, then the stand-ins.
# Ports and RepositoryPath come from 004_WorkflowHostingService/App.config (copied as Workflow.Hosting.Service.exe.config).
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build 004_WorkflowHostingService/Workflow.Hosting.Service.csproj -nologo -v:q
dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v:q

config=build/Workflow.Hosting.Service/Workflow.Hosting.Service.exe.config
setting() { sed -n "s/.*key=\"$1\" value=\"\([^\"]*\)\".*/\1/p" "$config"; }
repository=$(setting RepositoryPath)
sql_port=$(sed -n 's/.*Data Source=127\.0\.0\.1,\([0-9]*\).*/\1/p' "$config")

# The repository: the example pack (packs already there are kept); every pack folder gets the agent assemblies
# (WorkflowPack.AssemblyPath = the xamlx folder = the agent AppDomain's base).
mkdir -p "$repository"
cp -r example/. "$repository/"
find "$repository" -name '*.xamlx' -printf '%h\n' | sort -u | while read -r pack; do
  cp build/Workflow.Common.Activities/*.dll build/Workflow.Common.Activities/*.exe "$pack/"
done

pids=()
stop_stand_ins() { for pid in "${pids[@]}"; do kill "$pid" 2>/dev/null || true; done; }
trap stop_stand_ins EXIT
mono build/SqlServer/SqlServer.exe "$sql_port" > >(sed -u 's/^/[sqlserver] /') 2>&1 &
pids+=($!)
mono build/Gateway/Gateway.exe "$(setting GatewayServicePort)" > >(sed -u 's/^/[gateway] /') 2>&1 &
pids+=($!)

mono build/Workflow.Hosting.Service/Workflow.Hosting.Service.exe
