@echo off
REM Stand-in for the CAD translator launcher: runs the stand-in program beside this script
REM (cad_run.exe, see Program.cs) with the same arguments and returns its exit code.
"%~dp0cad_run.exe" %*
exit /b %ERRORLEVEL%
