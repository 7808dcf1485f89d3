#!/usr/bin/env bash
# Installs what is missing, starts MariaDB on 127.0.0.1, builds and runs all tests.
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build Organiser.sln -nologo -v q
dotnet test tests/Tests.csproj --no-build -nologo
