# Builds everything (FlickrEngine.dll, the stand-ins, the example, the tests) and runs the tests under Mono.
XUNIT = $(HOME)/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe

build:
	dotnet build tests
	dotnet build example

test: build
	mono $(XUNIT) tests/bin/Debug/net48/FlickrEngine.Tests.dll -noshadow

example: build
	mono example/bin/Debug/net48/Example.exe

.PHONY: build test example
