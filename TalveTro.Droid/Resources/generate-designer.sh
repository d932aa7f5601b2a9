#!/usr/bin/env bash
# Makes src/Resource.designer.cs from the resources with Debian's aapt (packages aapt, android-framework-res).
# Resource names keep the case of their file names, as Xamarin.Android's designer does.
set -euo pipefail
cd "$(dirname "$0")/.."
work=$(mktemp -d)
mkdir -p "$work/res" "$work/gen"
cp -r Resources/*/ "$work/res/"
for f in "$work"/res/*/*.xml; do
    lower=$(dirname "$f")/$(basename "$f" | tr 'A-Z' 'a-z')
    [ "$f" = "$lower" ] || mv "$f" "$lower"
done
aapt package -f -m -J "$work/gen" -M Properties/AndroidManifest.xml -S "$work/res" \
    -I /usr/share/android-framework-res/framework-res.apk
python3 - "$work/gen/co/uk/talvetro/R.java" Resources src/Resource.designer.cs <<'PY'
import os, re, sys
java, resources, out = sys.argv[1:]
names = {"attr": "Attribute", "id": "Id", "layout": "Layout", "menu": "Menu", "string": "String"}
cased = {os.path.splitext(f)[0].lower(): os.path.splitext(f)[0]
         for d in os.listdir(resources) if os.path.isdir(os.path.join(resources, d))
         for f in os.listdir(os.path.join(resources, d))}
lines = ["#pragma warning disable 1591", "", "namespace TalveTro.Droid {", "\t", "\t",
         "\t[global::System.CodeDom.Compiler.GeneratedCodeAttribute(\"Xamarin.Android.Build.Tasks\", \"13.0.0.73\")]",
         "\tpublic partial class Resource {", "\t\t",
         "\t\tpublic partial class Style {", "\t\t\t", "\t\t\tstatic Style() {",
         "\t\t\t\tglobal::Android.Runtime.ResourceIdManager.UpdateIdValues();", "\t\t\t}", "\t\t\t",
         "\t\t\tprivate Style() {", "\t\t\t}", "\t\t}"]
for kind, body in re.findall(r"public static final class (\w+) \{(.*?)\n    \}", open(java).read(), re.S):
    lines += ["\t\t", "\t\tpublic partial class %s {" % names[kind]]
    for name, value in re.findall(r"public static final int (\w+)=(0x[0-9a-f]+);", body):
        name = name if kind in ("id", "string", "attr") else cased.get(name, name)
        lines.append("\t\t\tpublic const int %s = %d;" % (name, int(value, 16)))
    lines.append("\t\t}")
lines += ["\t}", "}", "#pragma warning restore 1591", ""]
open(out, "w").write("\n".join(lines))
PY
rm -rf "$work"
