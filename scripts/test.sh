#!/usr/bin/env bash
# Builds the solution and runs every test. Starts what the tests need when it is not up
# (MariaDB, the FTP server, the stand-in server) and stops what it started.
set -euo pipefail
cd "$(dirname "$0")/.."
ROOT=$(pwd)
source scripts/services.sh
trap stop_services EXIT
dotnet build Backend.sln -nologo -v q
start_services
export MONO_IOMAP=all
dotnet test Backend.sln --no-build -nologo -v q
