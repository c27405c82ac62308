#!/bin/sh
# Stand-in for the CAD translator launcher, for Mono: runs the stand-in program beside this script
# (cad_run.exe, see Program.cs) with the same arguments. The build puts it there as cad_run.cmd,
# the name the program runs.
exec mono "$(dirname "$0")/cad_run.exe" "$@"
