# Builds the launcher (with its native stand-ins) and runs the tests.
.PHONY: build test start clean

build:
	dotnet build Launcher.csproj -c Release

test:
	MONO_IOMAP=all dotnet test tests/Launcher.Tests.csproj -c Release

clean:
	rm -rf bin obj tests/bin tests/obj

start:
	./example/start.sh
