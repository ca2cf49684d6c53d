# Builds everything, runs the tests, starts the program with its stand-ins and runs the setup
# example. See README.md.
CONFIG = Debug
OUT = bin/$(CONFIG)/net48
SERIAL_LINES = stubs/serial-lines.so
DEVICE = mono stubs/MultiLaserDevice/$(OUT)/MultiLaserDevice.exe stubs/MultiLaserDevice/multilaser.txt
TTY = /tmp/ttyMultiLaser
USB_PORT = 5201
TDIR = stubs

.PHONY: build test run install-driver clean

build: $(SERIAL_LINES)
	dotnet build ValreVo.sln -c $(CONFIG)

$(SERIAL_LINES): stubs/serial-lines.c
	gcc -shared -fPIC -o $@ $< -ldl

test: build
	LD_PRELOAD=$(CURDIR)/$(SERIAL_LINES) xvfb-run -a dotnet test ValreVo.sln -c $(CONFIG) --no-build

run: build
	socat pty,raw,echo=0,link=$(TTY) EXEC:"$(DEVICE)" & rs232=$$!; \
	socat TCP-LISTEN:$(USB_PORT),bind=127.0.0.1,reuseaddr,fork EXEC:"$(DEVICE)" & usb=$$!; \
	LD_PRELOAD=$(CURDIR)/$(SERIAL_LINES) USB_STANDIN_DEVICES=127.0.0.1:$(USB_PORT) mono src/$(OUT)/ValreVo.exe; \
	kill $$rs232 $$usb

install-driver: build
	PATH="$(abspath $(TDIR))/USB_Driver/Jalrilia_MultiLaser:$$PATH" mono examples/InstallDriver/$(OUT)/InstallDriver.exe $(TDIR)

clean:
	dotnet clean ValreVo.sln
	rm -f $(SERIAL_LINES)
