#!/usr/bin/env bash
# Builds everything and runs all tests: see scripts/prepare.sh for what it sets up first (the
# tests' database, meldaro_test, is created afresh).
DB=meldaro_test FRESH=1 source "$(dirname "$0")/scripts/prepare.sh"
dotnet test --no-build MeldaRo.sln
