# Firmware check of the Belbevex P005 bundle: the mower needs the update when the software package
# version of its main node differs from the version this bundle installs (Install/index.json).
# Runs with the bundle folder as working directory; fills ralretraCheckFirmwareResult. The update
# script imports bundle_version from here.
import clr
clr.AddReference('Newtonsoft.Json')
from Newtonsoft.Json.Linq import JObject
from System.IO import File

MAIN_NODE_TYPE = 40


def bundle_version():
    index = JObject.Parse(File.ReadAllText('Install/index.json'))
    for software in index['Softwares']:
        if int(software['NodeType']) == MAIN_NODE_TYPE:
            return str(software['Version'])
    return None


def check_firmware():
    response = alleZo.Send('System.GetSwPackageVersionString()', 2000)
    if response is None or response.ResponseResult != ResponseResult.Ok:
        # Failed stays set as the caller left it.
        return
    mower_version = response.OutParameters['swPackageVersion'].ValueAsString
    ralretraCheckFirmwareResult.FirmwareNeedUpdate = mower_version != bundle_version()
    if ralretraCheckFirmwareResult.FirmwareNeedUpdate:
        ralretraCheckFirmwareResult.AddOutdatedBoard('Main')
    ralretraCheckFirmwareResult.Failed = False
