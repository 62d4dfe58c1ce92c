# Update of the Belbevex P005 main software: every file of the bundle's Install folder is written to
# the mower's file system under /Install (the installer index last), then the mower extracts the
# installer and restarts on the new software; once reconnected it must answer the bundle's version.
# Progress goes to ralretraFirmwareUpdate.
from checkfirmware import bundle_version

INSTALL_FOLDER = 'Install'
INSTALLER_INDEX = 'index.json'
COMMAND_TIMEOUT = 2000
RECONNECT_ATTEMPTS = 10


def install_files():
    files = sorted(System.IO.Directory.GetFiles(INSTALL_FOLDER), key=lambda f: System.IO.Path.GetFileName(f) == INSTALLER_INDEX)
    return [(System.IO.Path.GetFileName(f), File.ReadAllBytes(f)) for f in files]


def fail(message):
    # Reported before the test runner fails the mandatory step, which stops the script.
    ralretraFirmwareUpdate.SoftwareUpdateFailed(message)
    ralretraTestRunner.Fail(message, 'update')


def send(command):
    response = alleZo.Send(command, COMMAND_TIMEOUT)
    result = response.ResponseResult if response is not None else ResponseResult.Timeout
    if result != ResponseResult.Ok:
        fail('%s: %s' % (command.split('(')[0], result))
        return None
    return response


def write_file(name, data, chunk_size, sent, total):
    opened = send('FileSystem.Open(volume:0, read:0, write:1, writeMode:1, create:1, path:/%s/%s)' % (INSTALL_FOLDER, name))
    if opened is None:
        return None
    handle = opened.OutParameters['file'].ValueAsUInt32
    for offset in range(0, data.Length, chunk_size):
        chunk = data[offset:offset + chunk_size]
        if send('FileSystem.Write(file: %d, length: %d, data: %s)' % (handle, chunk.Length, ralretraUtils.ByteArrayToString(chunk))) is None:
            return None
        sent += chunk.Length
        ralretraFirmwareUpdate.SoftwareUpdateProgress(sent * 100 // total)
    return sent if send('FileSystem.Close(file: %d)' % handle) is not None else None


def send_software():
    files = install_files()
    total = sum(data.Length for (name, data) in files)
    ralretraFirmwareUpdate.SoftwareUpdateWillBeginEx('Application', 'Main-App', total)
    payload = send('FileSystem.GetMaxPayloadSize()')
    if payload is None:
        return
    chunk_size = int(payload.OutParameters['maxPayloadSize'].ValueAsUInt32)
    sent = 0
    for (name, data) in files:
        sent = write_file(name, data, chunk_size, sent, total)
        if sent is None:
            return
    ralretraTestRunner.Pass('Sent %d files' % len(files), 'send_software')


def install():
    if send('Firmware.ExtractInstaller()') is None:
        return
    # The mower restarts at once and does not answer.
    alleZo.Send('SystemRestart.NormalRestart()', 500)
    ralretraTestRunner.Pass('Installed and restarted', 'install')


def verify():
    for attempt in range(RECONNECT_ATTEMPTS):
        alleZo.ReconnectAsync(System.Threading.CancellationToken()).Wait()
        if alleZo.ConnectionStatus == AlleZoConnectionStatus.Connected:
            break
        ralretraUtils.SleepSeconds(1)
    version = send('System.GetSwPackageVersionString()')
    if version is None:
        return
    ralretraTestRunner.AreEqual(bundle_version(), version.OutParameters['swPackageVersion'].ValueAsString, 'Software package version after the update', 'verify')
    IFirmwareUpdate.SoftwareUpdateCompleted(ralretraFirmwareUpdate)
