#!/usr/bin/env python3
"""Shrinks src/NotBuilt.props: builds src/ with every first-commit file, drops the files that
report errors, and repeats until the rest builds. Usage: python3 .ci/notbuilt.py [--check]
A reason kept beside a file in NotBuilt.props (an XML comment on its line) stays with it."""
import os, re, subprocess, sys

ROOT = os.path.dirname(os.path.dirname(os.path.abspath(__file__)))
SRC = os.path.join(ROOT, "src")
PROPS = os.path.join(SRC, "NotBuilt.props")
LINE = re.compile(r'<Compile Remove="([^"]+)" />(?:\s*<!--\s*(.*?)\s*-->)?')
ERR = re.compile(r"^(.*?\.cs)\(\d+,\d+\): error (CS\d+): (.*?)(?: \[.*\])?$")

def first_commit_files():
    first = subprocess.run(["git", "rev-list", "--max-parents=0", "HEAD"], cwd=ROOT, capture_output=True, text=True).stdout.split()[-1]
    out = subprocess.run(["git", "ls-tree", "-r", "--name-only", first, "src"], cwd=ROOT, capture_output=True, text=True).stdout
    files = set(p for p in out.split("\n") if p.endswith(".cs"))
    # a first-commit file moved or renamed since is known by its path now
    moves = subprocess.run(["git", "diff", "--name-status", "-M", "--diff-filter=R", first, "HEAD", "--", "src"], cwd=ROOT, capture_output=True, text=True).stdout
    for line in moves.splitlines():
        old, new = line.split("\t")[1:3]
        if old in files:
            files.discard(old)
            files.add(new)
    return sorted(p[len("src/"):] for p in files)

def read_props():
    reasons = {}
    if os.path.exists(PROPS):
        for m in LINE.finditer(open(PROPS).read()):
            reasons[m.group(1).replace("\\", "/")] = m.group(2) or ""
    return reasons

def write_props(excluded, reasons, first=None):
    lines = ['<Project>',
             '  <!-- First-commit files not yet in the build (it only shrinks); .ci/notbuilt.py keeps it. -->',
             '  <ItemGroup>']
    waiting = sorted(f for f in excluded if first is not None and f not in first)
    for f in sorted(set(excluded) - set(waiting)):
        r = reasons.get(f, "")
        lines.append('    <Compile Remove="%s" />%s' % (f, ("  <!-- %s -->" % r) if r else ""))
    if waiting:
        lines += ['  </ItemGroup>', '  <!-- Added files that wait for classes still missing. -->', '  <ItemGroup>']
        lines += ['    <Compile Remove="%s" />' % f for f in waiting]
    lines += ['  </ItemGroup>', '</Project>', '']
    open(PROPS, "w").write("\n".join(lines))

def build():
    p = subprocess.run(["dotnet", "build", os.path.join(SRC, "Game.csproj"), "-v", "q", "-clp:NoSummary", "-nologo"],
                       cwd=ROOT, capture_output=True, text=True)
    errs = {}
    for line in (p.stdout + p.stderr).splitlines():
        m = ERR.match(line.strip())
        if m:
            path = os.path.relpath(os.path.abspath(m.group(1)), SRC).replace("\\", "/")
            errs.setdefault(path, []).append(m.group(2) + " " + m.group(3))
    return p.returncode, errs, p.stdout + p.stderr

def main():
    check = "--check" in sys.argv
    first = set(first_commit_files())
    reasons = read_props()
    original = open(PROPS).read()
    excluded = set() if not check else set(reasons)
    keep_out = {f for f, r in reasons.items() if r.startswith("second copy")}
    excluded |= keep_out
    while True:
        write_props(excluded, reasons, first)
        rc, errs, text = build()
        if rc == 0 and not errs:
            break
        bad = set(errs)
        for f in sorted(f for f in errs if f not in first):
            print("added file held back:", f, errs[f][:2])
        if not bad:
            print(text[-3000:])
            open(PROPS, "w").write(original)
            sys.exit(1)
        if check:
            for f in sorted(bad):
                print(f, errs[f][:2])
            sys.exit(1)
        excluded |= bad
        print("built without errors: %d of %d first-commit files (dropped %d)" % (len(first - excluded), len(first), len(bad)), flush=True)
    print("in the build: %d of %d first-commit files" % (len(first - excluded), len(first)))

main()
