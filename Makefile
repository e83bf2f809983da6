# Builds the program, the SQL Server stand-in (stubs/) and the tests in one go.
#   make        build all three
#   make test   build, then run every test under Xvfb (as root: it sets up mail and printer)
#   make run    start the stand-in on core.db (schema and sample data when new), run the program, stop the stand-in
XBUILD = xbuild /nologo /verbosity:quiet
DB = core.db
PORT = 1433

all:
	$(XBUILD) ConsentDb.csproj
	$(XBUILD) stubs/SqlServer.csproj
	$(XBUILD) tests/ConsentDb.Tests.csproj

# The report tests mail to smtp.mailhost.example (pointed at this machine) and print through
# CUPS, so the cups-pdf printer is set up first when missing.
test: all
	grep -q 'smtp\.mailhost\.example' /etc/hosts || echo '127.0.0.1 smtp.mailhost.example' >> /etc/hosts
	pgrep -x cupsd > /dev/null || (/usr/sbin/cupsd && sleep 2)
	lpstat -p PDF > /dev/null 2>&1 || (lpadmin -p PDF -v cups-pdf:/ -m lsb/usr/cups-pdf/CUPS-PDF_noopt.ppd -E && lpadmin -d PDF)
	xvfb-run -a nunit-console -nologo tests/bin/ConsentDb.Tests.dll

run: all
	mono stubs/bin/SqlServer.exe $(DB) sa consent $(PORT) db/Core.sql db/Sample.sql & \
	sleep 2; mono bin/ConsentDb.exe; kill $$!

.PHONY: all test run
