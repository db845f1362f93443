#!/usr/bin/env bash
# Starts the program here with the stand-ins: a fake WeChat in a fresh HOME, the pipe's server, and
# wxocr.exe on the current DISPLAY. Drag over text; the pipe server prints what was read.
set -e
cd "$(dirname "$0")"
bash build.sh
home=$(mktemp -d)
bash fake-wechat.sh "$home"
mono bin/PipeServer.exe &
server=$!
HOME=$home MONO_IOMAP=all LD_LIBRARY_PATH=$PWD/bin mono ../src/wxocr/bin/Debug/net48/wxocr.exe
# 程序结束后给管道服务一点时间打印，然后结束它（Esc 时它仍在等待）
sleep 1
kill $server 2>/dev/null || true
rm -rf "$home"
