# Builds the program, the SQL Server stand-in (stubs/) and the tests in one go.
#   make        build all three
#   make test   build, then run every test under Xvfb
#   make run    start the stand-in on core.db (schema and sample data when new), run the program, stop the stand-in
XBUILD = xbuild /nologo /verbosity:quiet
DB = core.db
PORT = 1433

all:
	$(XBUILD) ConsentDb.csproj
	$(XBUILD) stubs/SqlServer.csproj
	$(XBUILD) tests/ConsentDb.Tests.csproj

test: all
	xvfb-run -a nunit-console -nologo tests/bin/ConsentDb.Tests.dll

run: all
	mono stubs/bin/SqlServer.exe $(DB) sa consent $(PORT) db/Core.sql db/Sample.sql & \
	sleep 2; MONO_IOMAP=all mono bin/ConsentDb.exe; kill $$!

.PHONY: all test run
