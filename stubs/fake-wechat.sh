#!/usr/bin/env bash
# Stand-in for a WeChat 4.x install: lays out, under the HOME given as $1, what WeChatPathResolver
# looks for: Mono's registry value HKCU\SOFTWARE\Tencent\Weixin InstallPath pointing at a folder with
# a 4.x.x.x version folder, and the OCR plugin's wxocr.dll (an empty file: libwcocr.so does the work).
set -e
home=$1
mkdir -p "$home/Weixin/4.0.0.0" "$home/AppData/Roaming/Tencent/xwechat/XPlugin/Plugins/WeChatOcr/1/extracted"
touch "$home/AppData/Roaming/Tencent/xwechat/XPlugin/Plugins/WeChatOcr/1/extracted/wxocr.dll"
mkdir -p "$home/.mono/registry/CurrentUser/software/tencent/weixin"
cat > "$home/.mono/registry/CurrentUser/software/tencent/weixin/values.xml" <<XML
<values>
<value name="InstallPath" type="string">$home/Weixin</value>
</values>
XML
