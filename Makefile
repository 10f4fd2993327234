XUNIT = $(shell dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
URL = http://127.0.0.1:8080/UPl/UID22009A.aspx?ZZLiveBlock=DEMO

.PHONY: build test run start stop

build:
	dotnet build src/Ixlelin.UserPanel.csproj
	dotnet build stubs/LLDocument/LLDocument.csproj
	dotnet build tests/UID22009A.Tests.csproj

web/App_Data/ERP.db:
	mkdir -p web/App_Data
	sqlite3 $@ < db/ERP.sql

start:
	mkdir -p logs web/Temp
	MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:$(CURDIR)/web/ /socket=tcp:127.0.0.1:9000 > logs/mono.log 2>&1 & echo $$! > logs/mono.pid
	nginx -p $(CURDIR)/ -c host/nginx.conf
	for i in $$(seq 120); do curl -sf -o /dev/null "$(URL)" && exit 0; sleep 1; done; exit 1

run: build web/App_Data/ERP.db start
	@echo "Open $(URL)"

test: build
	rm -f web/App_Data/ERP.db
	$(MAKE) web/App_Data/ERP.db start
	mono $(XUNIT) tests/bin/UID22009A.Tests.dll; s=$$?; $(MAKE) stop; exit $$s

stop:
	-kill `cat logs/mono.pid`
	-nginx -p $(CURDIR)/ -c host/nginx.conf -s stop
