#!/usr/bin/env python3
"""Makes the app's Resource class the way Xamarin.Android's build does.

1. Copies Resources/ to a work folder with lower-case file names (.axml -> .xml), lower-casing
   the @type/Name references to file-based resources inside the XML files as well.
2. Runs aapt (Debian's `aapt`, `-I framework-res.apk`) to make R.java.
3. Writes the C# Resource class (namespace given) from R.java, with the file-based names
   mapped back to the casing of the original file names (Resource.Layout.MainView).
4. Writes resource-ids.json: every resource id with its type, its name as the code spells it,
   its name as aapt and the XML spell it, its source file and, for values, its value.
"""
import argparse
import json
import os
import re
import shutil
import subprocess
import sys
import xml.etree.ElementTree as ET

# aapt's R.java class -> Xamarin's Resource nested class.
CLASS_NAMES = {
    'anim': 'Animation', 'animator': 'Animator', 'array': 'Array', 'attr': 'Attribute',
    'bool': 'Boolean', 'color': 'Color', 'dimen': 'Dimension', 'drawable': 'Drawable',
    'font': 'Font', 'fraction': 'Fraction', 'id': 'Id', 'integer': 'Integer',
    'interpolator': 'Interpolator', 'layout': 'Layout', 'menu': 'Menu', 'mipmap': 'Mipmap',
    'plurals': 'Plurals', 'raw': 'Raw', 'string': 'String', 'style': 'Style',
    'styleable': 'Styleable', 'transition': 'Transition', 'xml': 'Xml',
}
# Resource types named after their files (res/<type>[-qualifiers]/<name>.<ext>).
FILE_TYPES = {'anim', 'animator', 'color', 'drawable', 'font', 'interpolator', 'layout', 'menu',
              'mipmap', 'raw', 'transition', 'xml'}
REF = re.compile(r'@(\+?)(' + '|'.join(sorted(FILE_TYPES)) + r')/([A-Za-z0-9_.]+)')


def stem(filename):
    name = filename
    if name.endswith('.9.png'):
        return name[:-6]
    return os.path.splitext(name)[0]


def copy_lowercase(res_dir, work_res, names):
    """Copies res_dir to work_res with lower-case file names; fills names[type][lower] = original.
    Returns [(type, original name, source path relative to res_dir's parent)] of file resources."""
    if os.path.isdir(work_res):
        shutil.rmtree(work_res)
    os.makedirs(work_res)
    files = []
    for folder in sorted(os.listdir(res_dir)):
        src_folder = os.path.join(res_dir, folder)
        if not os.path.isdir(src_folder):
            continue
        rtype = folder.split('-')[0]
        dst_folder = os.path.join(work_res, folder.lower())
        os.makedirs(dst_folder, exist_ok=True)
        for fname in sorted(os.listdir(src_folder)):
            src = os.path.join(src_folder, fname)
            if not os.path.isfile(src) or fname.startswith('.'):
                continue
            dst_name = fname.lower()
            if dst_name.endswith('.axml'):
                dst_name = dst_name[:-5] + '.xml'
            dst = os.path.join(dst_folder, dst_name)
            if rtype != 'values' and rtype in FILE_TYPES:
                original = stem(fname)
                names.setdefault(rtype, {})[original.lower()] = original
                files.append((rtype, original, os.path.join(os.path.basename(res_dir), folder, fname)))
            if dst_name.endswith('.xml'):
                with open(src, encoding='utf-8-sig') as f:
                    text = f.read()
                text = REF.sub(lambda m: '@' + m.group(1) + m.group(2) + '/' + m.group(3).lower(), text)
                with open(dst, 'w', encoding='utf-8') as f:
                    f.write(text)
            else:
                shutil.copyfile(src, dst)
    return files


def parse_r_java(path):
    """Returns {rtype: [(name, value)]} where value is an int, or a list of ints for styleables."""
    text = open(path, encoding='utf-8').read()
    result = {}
    for cls in re.finditer(r'public static final class (\w+) \{(.*?)\n    \}', text, re.S):
        rtype, body = cls.group(1), cls.group(2)
        body = re.sub(r'/\*.*?\*/', '', body, flags=re.S)
        entries = []
        for m in re.finditer(r'public static final int\[\]\s+(\w+)\s*=\s*\{([^}]*)\};', body):
            values = [int(v, 0) for v in re.split(r'[\s,]+', m.group(2).strip()) if v]
            entries.append((m.group(1), values))
        for m in re.finditer(r'public static final int\s+(\w+)\s*=\s*(-?(?:0x[0-9a-fA-F]+|\d+));', body):
            entries.append((m.group(1), int(m.group(2), 0)))
        result[rtype] = entries
    return result


def read_values(res_dir):
    """Values of string/color/dimen/bool/integer entries and attr formats from res/values*/."""
    values = {}
    for folder in sorted(os.listdir(res_dir)):
        if folder != 'values':
            continue
        for fname in sorted(os.listdir(os.path.join(res_dir, folder))):
            if not fname.endswith('.xml'):
                continue
            root = ET.parse(os.path.join(res_dir, folder, fname)).getroot()
            for el in root.iter():
                name = el.get('name')
                if name is None:
                    continue
                tag = el.tag
                if tag in ('string', 'color', 'dimen', 'bool', 'integer'):
                    text = ''.join(el.itertext())
                    if tag == 'string':
                        text = unescape_string(text)
                    values[(tag, name)] = text
                elif tag == 'attr' and el.get('format'):
                    values[('attr', name)] = el.get('format')
                elif tag == 'style':
                    items = {i.get('name'): (i.text or '') for i in el.findall('item')}
                    style = {'xmlName': name, 'items': items}
                    if el.get('parent'):
                        style['parent'] = el.get('parent')
                    values[('style', name.replace('.', '_'))] = style
    return values


def unescape_string(text):
    text = text.strip()
    if len(text) >= 2 and text[0] == '"' and text[-1] == '"':
        text = text[1:-1]
    out, i = [], 0
    while i < len(text):
        c = text[i]
        if c == '\\' and i + 1 < len(text):
            n = text[i + 1]
            out.append({'n': '\n', 't': '\t'}.get(n, n))
            i += 2
            continue
        out.append(c)
        i += 1
    return ''.join(out)


CS_KEYWORDS = set('''abstract as base bool break byte case catch char checked class const continue decimal
default delegate do double else enum event explicit extern false finally fixed float for foreach goto if
implicit in int interface internal is lock long namespace new null object operator out override params
private protected public readonly ref return sbyte sealed short sizeof stackalloc static string struct
switch this throw true try typeof uint ulong unchecked unsafe ushort using virtual void volatile
while'''.split())


def cs_name(rtype, name, names):
    if rtype in FILE_TYPES:
        return names.get(rtype, {}).get(name, name)
    return name


def cs_ident(name):
    return '@' + name if name in CS_KEYWORDS else name


def write_designer(path, namespace, r, names):
    lines = [
        '// <auto-generated>',
        '// Made by build/gen_resources.py from Resources/ through aapt; do not edit.',
        '// </auto-generated>',
        '#pragma warning disable 1591',
        '',
        'namespace ' + namespace,
        '{',
        '\tpublic partial class Resource',
        '\t{',
    ]
    for rtype in sorted(r, key=lambda t: CLASS_NAMES.get(t, t)):
        cls = CLASS_NAMES.get(rtype, rtype[:1].upper() + rtype[1:])
        lines.append('\t\tpublic partial class ' + cls)
        lines.append('\t\t{')
        for name, value in r[rtype]:
            n = cs_ident(cs_name(rtype, name, names))
            if isinstance(value, list):
                arr = ', '.join('0x%08X' % (v & 0xffffffff) for v in value)
                lines.append('\t\t\tpublic static readonly int[] %s = new int[] { %s };' % (n, arr))
            elif rtype == 'styleable':
                lines.append('\t\t\tpublic const int %s = %d;' % (n, value))
            else:
                lines.append('\t\t\tpublic const int %s = unchecked((int)0x%08X);' % (n, value & 0xffffffff))
        lines.append('\t\t}')
    lines += ['\t}', '}', '']
    write_if_changed(path, '\n'.join(lines))


def write_ids(path, package, r, names, files, values):
    file_of = {(t, n.lower()): f for t, n, f in files}
    resources = []
    styleables = {}
    for rtype, entries in sorted(r.items()):
        if rtype == 'styleable':
            arrays = {n: v for n, v in entries if isinstance(v, list)}
            for n, v in arrays.items():
                attrs = {}
                for an, av in entries:
                    if not isinstance(av, list) and an.startswith(n + '_') and 0 <= av < len(v):
                        attrs[an[len(n) + 1:]] = av
                styleables[n] = {'attrs': [a for a, _ in sorted(attrs.items(), key=lambda x: x[1])],
                                 'ids': [x & 0xffffffff for x in v]}
            continue
        for name, value in entries:
            entry = {'id': value, 'type': rtype, 'name': cs_name(rtype, name, names), 'resName': name}
            f = file_of.get((rtype, name))
            if f:
                entry['file'] = f.replace(os.sep, '/')
            # aapt turns style dots into underscores (AppTheme_NoTitleBar); resName keeps the XML's dots.
            v = values.get((rtype, name))
            if isinstance(v, dict) and 'xmlName' in v:
                entry['resName'] = v.pop('xmlName')
            if v is not None:
                entry['value'] = v
            resources.append(entry)
    doc = {'package': package, 'resources': resources, 'styleables': styleables}
    write_if_changed(path, json.dumps(doc, indent=1, ensure_ascii=False) + '\n')


def write_if_changed(path, text):
    os.makedirs(os.path.dirname(os.path.abspath(path)), exist_ok=True)
    if os.path.exists(path) and open(path, encoding='utf-8').read() == text:
        os.utime(path)
        return
    with open(path, 'w', encoding='utf-8') as f:
        f.write(text)


def main():
    p = argparse.ArgumentParser()
    p.add_argument('--res', required=True, help='the Resources folder')
    p.add_argument('--manifest', required=True)
    p.add_argument('--work', required=True, help='intermediate folder')
    p.add_argument('--designer', required=True)
    p.add_argument('--ids', required=True, help='resource-ids.json to write')
    p.add_argument('--namespace', required=True)
    p.add_argument('--aapt', default='aapt')
    p.add_argument('--framework', default='/usr/share/android-framework-res/framework-res.apk')
    a = p.parse_args()

    names = {}
    work_res = os.path.join(a.work, 'res')
    files = copy_lowercase(a.res, work_res, names)
    gen = os.path.join(a.work, 'gen')
    if os.path.isdir(gen):
        shutil.rmtree(gen)
    os.makedirs(gen)
    cmd = [a.aapt, 'package', '-f', '-m', '-J', gen, '-M', a.manifest, '-S', work_res,
           '-I', a.framework, '--output-text-symbols', gen]
    proc = subprocess.run(cmd, capture_output=True, text=True)
    if proc.returncode != 0:
        sys.stderr.write(proc.stdout + proc.stderr)
        sys.stderr.write('gen_resources: aapt failed: ' + ' '.join(cmd) + '\n')
        return 1
    r_java = [os.path.join(d, f) for d, _, fs in os.walk(gen) for f in fs if f == 'R.java']
    if len(r_java) != 1:
        sys.stderr.write('gen_resources: expected one R.java under %s, found %d\n' % (gen, len(r_java)))
        return 1
    package = ET.parse(a.manifest).getroot().get('package')
    r = parse_r_java(r_java[0])
    write_designer(a.designer, a.namespace, r, names)
    write_ids(a.ids, package, r, names, files, read_values(a.res))
    return 0


if __name__ == '__main__':
    sys.exit(main())
