# make test: builds everything (the Windows calls' stand-in too) and runs the tests.
# make run: starts the tray program; make client: starts the CRM client stand-in. See README.md.
NATIVE := $(CURDIR)/stubs/bin/libUser32.so
STUBS := LD_PRELOAD=$(NATIVE) LD_LIBRARY_PATH=$(CURDIR)/stubs/bin

# The tests run outside UTC, where the UTC date formats must still keep their own text.
test: $(NATIVE)
	TZ=America/New_York $(STUBS) dotnet test tests/GMTray.Tests.csproj

$(NATIVE): stubs/user32.c
	mkdir -p stubs/bin
	gcc -shared -fPIC -o $@ $< -lX11

run: $(NATIVE)
	dotnet build src/GMTray.csproj
	$(STUBS) mono src/bin/Debug/net48/GMTray.exe

client:
	dotnet build stubs/GMClient/GMClient.csproj
	mono stubs/GMClient/bin/Debug/net48/GMClient.exe

.PHONY: test run client
