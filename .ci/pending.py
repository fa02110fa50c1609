#!/usr/bin/env python3
"""Rewrites src/Pending.props: builds src, moves every file with a compile error onto the
pending list, and repeats until what is left builds. Run from the project's root."""
import fcntl, re, subprocess, sys

PROPS = 'src/Pending.props'
ERR = re.compile(r'^(?:/.*?/src/)(.+?\.cs)\(\d+,\d+\): error ')


def write(pending):
    lines = ''.join(f'    <Compile Remove="{p}" />\n' for p in sorted(pending))
    open(PROPS, 'w').write(f'<Project>\n  <ItemGroup>\n{lines}  </ItemGroup>\n</Project>\n')


lock = open('/tmp/pending.lock', 'w')
fcntl.flock(lock, fcntl.LOCK_EX)  # helpers append under the same lock
pending = set()
while True:
    write(pending)
    out = subprocess.run(['dotnet', 'build', 'src/Studio.csproj', '-nologo', '-v:q', '-clp:NoSummary'],
                         capture_output=True, text=True).stdout
    bad = {m.group(1) for line in out.splitlines() if (m := ERR.match(line))}
    if not bad:
        if 'error' in out and 'Build succeeded' not in out:
            print(out[-3000:]); sys.exit(1)
        break
    pending |= bad
    print(f'{len(bad)} more pending, {len(pending)} in all', flush=True)
print(f'{len(pending)} files pending')
