#!/bin/sh
# Loads the identity database's tables and the sample data into the running SQL stand-in (127.0.0.1,14330, sa);
# the tenant databases get their DbUp schema first. For fresh databases (an empty stand-in data folder).
set -e
cd "$(dirname "$0")"
CS="Server=127.0.0.1,14330;User Id=sa;Password=${SA_PASSWORD:-Passw0rd!};Encrypt=False;TrustServerCertificate=True"
dotnet build Loader -v q -nologo
L="dotnet Loader/bin/Debug/net10.0/Loader.dll"
$L "$CS;Database=td13identity" ../../Ixletor.Identity/Sql/td13identity.sql identity.sql
$L --dbup "$CS;Database=tenant1" tenant1.sql mainapp.sql
$L --dbup "$CS;Database=tenant2" tenant2.sql
