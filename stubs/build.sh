#!/usr/bin/env bash
# Builds the stand-ins (libshcore.so, libwcocr.so, PipeServer.exe) into stubs/bin and the program.
set -e
cd "$(dirname "$0")"
mkdir -p bin
gcc -shared -fPIC -o bin/libshcore.so shcore.c
gcc -shared -fPIC -o bin/libwcocr.so wcocr.c -ltesseract -lleptonica
mcs -out:bin/PipeServer.exe PipeServer.cs
dotnet build ../src/wxocr -nologo -v q
