#!/bin/bash
# Builds Gem.sln and runs every test.
set -e
cd "$(dirname "$0")/.."
dotnet build Gem.sln
dotnet test Gem.sln --no-build
