# Builds the launcher (with its native stand-ins) and runs the tests.
.PHONY: build test start clean

build:
	dotnet build Launcher.csproj -c Release

test:
	-grep -q www.vendor.example /etc/hosts || echo "127.0.0.1 www.vendor.example" >> /etc/hosts
	MONO_IOMAP=all dotnet test tests/Launcher.Tests.csproj -c Release

clean:
	rm -rf bin obj tests/bin tests/obj

start:
	./example/start.sh
