/*
 * Windows settings that keep firmware bundles in a BundlesTemp folder under local application
 * data. They return null for the Python library, download, installer and update paths.
 */
using System;
using System.IO;
using Robotics.ConsumerProgramming.Enums;
using Robotics.ConsumerProgramming.Interfaces;

namespace Robotics.ConsumerProgramming.Models
{
    public class SettingsWindows : ISettings
    {
        private readonly string _baseFilePath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private readonly string _firmwareDirectory;

        public SettingsWindows()
        {
            _firmwareDirectory = Path.Combine(_baseFilePath, "BundlesTemp");
            // Each new instance deletes any existing BundlesTemp folder with all its contents
            // before recreating it. Bundles left from an earlier run, or held by another live
            // instance, are therefore removed.
            if (Directory.Exists(_firmwareDirectory))
            {
                Directory.Delete(_firmwareDirectory, true);
            }
            Directory.CreateDirectory(_firmwareDirectory);
        }
        public Platform GetPlatform() => Platform.Windows;

        public string GetFirmwareDirectoryPath() => _firmwareDirectory;

        public string GetPythonLibDirectoryPath() => null;

        public string GetDownloadDirectoryPath() => null;

        public string GetInstallerUrl() => null;

        public string GetUpdateFileUrl() => null;
    }
}
