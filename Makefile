# Builds the native stand-ins with gcc and the .NET projects; "make test" also runs the tests.
NATIVE = bin/libwinapi.so bin/program/FILEminimizer.exe

build: $(NATIVE)
	dotnet build FILEminimizer.slnx

test: $(NATIVE)
	xvfb-run -a env MONO_IOMAP=all dotnet test FILEminimizer.slnx

bin/libwinapi.so: stubs/Windows/winapi.c stubs/Windows/window.h
	mkdir -p bin
	gcc -shared -fPIC -o $@ $<

bin/program/FILEminimizer.exe: stubs/FILEminimizer/FILEminimizer.c stubs/Windows/window.h
	mkdir -p bin/program
	gcc -o $@ $<

.PHONY: build test
