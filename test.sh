#!/usr/bin/env bash
# 全プロジェクトをビルドし、Mono 上で全テストを実行する
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Aloha.sln
export MONO_IOMAP=all
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
xvfb-run -a mono "$runner" tests/Aloha.Tests/bin/Debug/net48/Aloha.Tests.dll
