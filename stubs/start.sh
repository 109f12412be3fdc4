#!/bin/bash
# Starts the updater on the sample package: stubs/start.sh [system|data]
# Lays out a package folder and two install folders (math, science) under the temp folder.
set -e
type=${1:-system}
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
pkg=$work/package

dotnet build -nologo -v q "$here/../src/StdbUpdateUsingCabs.csproj" -o "$pkg" >/dev/null
dotnet build -nologo -v q "$here/CacheCreator/CacheCreator.csproj" -o "$work/CacheCreator" >/dev/null

cp -r "$here/sample/package/." "$here/sample/$type/"*.xml "$pkg/"
for dir in "$here/sample/$type"/*/; do
  gcab -c -z -n "$pkg/$(basename "$dir").cab" "$dir"_*
done
cp "$(fc-match -f '%{file}' sans)" "$pkg/SampleFont.ttf"

cp -r "$here/sample/install" "$work/install"
for dir in "$work/install"/*/; do
  cp "$work/CacheCreator/CacheCreator.exe" "$dir"
done
cat > "$pkg/StdbUpdateUsingCabs.exe.config" <<CONFIG
<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <appSettings>
    <add key="math" value="$work/install/math" />
    <add key="science" value="$work/install/science" />
  </appSettings>
</configuration>
CONFIG

echo "package: $pkg"
echo "install folders: $work/install"
[ -n "$DISPLAY" ] || run="xvfb-run -a"
MONO_IOMAP=all $run mono "$pkg/StdbUpdateUsingCabs.exe"
