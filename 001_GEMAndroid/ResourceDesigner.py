#!/usr/bin/env python3
"""Turns the R.java that aapt made into Resource.designer.cs (class Gem.Droid.Resource, as Xamarin does).

Usage: ResourceDesigner.py R.java Resources/ Resource.designer.cs
aapt was given lower-cased file names, so file-based names (layout, drawable, menu ...) are mapped back
to the casing of the files in Resources/; value names (ids, strings ...) keep their casing.
"""
import os
import re
import sys

rjava, resdir, out = sys.argv[1:4]
original = {}
for kind in os.listdir(resdir):
	if kind.split("-")[0] != "values":
		for f in os.listdir(os.path.join(resdir, kind)):
			name = f.split(".")[0]
			original[(kind.split("-")[0], name.lower())] = name

lines = ["// Generated from aapt's R.java by ResourceDesigner.py; do not edit.", "namespace Gem.Droid", "{",
	"\tpublic partial class Resource", "\t{"]
kind = None
for line in open(rjava, encoding="utf-8"):
	m = re.match(r"\s*public static final class (\w+) \{", line)
	if m:
		kind = m.group(1)
		lines += ["\t\tpublic partial class " + {"attr": "Attribute"}.get(kind, kind.capitalize()), "\t\t{"]
		continue
	m = re.match(r"\s*public static final int (\w+)=(0x[0-9a-f]+);", line)
	if m and kind:
		lines.append("\t\t\tpublic const int %s = %s;" % (original.get((kind, m.group(1)), m.group(1)), m.group(2)))
	elif re.match(r"\s*\}", line) and kind:
		lines.append("\t\t}")
		kind = None
lines += ["\t}", "}", ""]
with open(out, "w", encoding="utf-8") as f:
	f.write("\n".join(lines))
