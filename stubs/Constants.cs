// Stand-in for the host application, not part of the plug-in: file, element and attribute names
// of the configuration files that the rule sets read.
namespace Intel.DSA.CommonCore.Rules
{
    public static class Constants
    {
        public const string RstConfigFileName = "rst-config.json";

        // drive_detect_IMAS.xml: <Product><Name/><Model oem="" configId="" marketingName="">full model</Model></Product>
        public const string PmDetectionProductElement = "Product";
        public const string PmDetectionNameElement = "Name";
        public const string PmDetectionModelElement = "Model";
        public const string PmDetectionModelOemAttribute = "oem";
        public const string PmDetectionModelIdAttribute = "configId";
        public const string PmDetectionMarketingNameAttribute = "marketingName";

        // firmware_mapping_IMAS.xml: <Platform><Products><Product name=""><Oems><Oem name=""><FirmwareMappings>
        //   <FirmwareMapping configId=""><FromFw/><ToFw/></FirmwareMapping>
        public const string FmProductsElement = "Products";
        public const string FmProductNameAttribute = "name";
        public const string FmOemsElement = "Oems";
        public const string FmOemNameAttribute = "name";
        public const string FmFirmwareMappingsElement = "FirmwareMappings";
        public const string FmFromFwElement = "FromFw";
        public const string FmToFwElement = "ToFw";
        public const string FirmwareMapGenericOemName = "Generic";
        public const string FirmwareMapJayCrestModelName = "JayCrest";

        // firmware_tools_IMAS.xml: <Tool><Name/><NameResourceId/><Guid/><ToolNotPresentMsgId/>
        //   <FirmwareUpdateAvailableMsgId/><LaunchMsgId/><SupportedOses><Os><DsaId/></Os></SupportedOses></Tool>
        public const string FtNameElement = "Name";
        public const string FtNameResourceIdElement = "NameResourceId";
        public const string FtGuidElement = "Guid";
        public const string FtToolNotPresentMsgIdElement = "ToolNotPresentMsgId";
        public const string FtFirmwareUpdateAvailableMsgIdElement = "FirmwareUpdateAvailableMsgId";
        public const string FtLaunchMsgIdElement = "LaunchMsgId";
        public const string FtSupportedOsesElement = "SupportedOses";
        public const string FtSupportedOsDsaIdElement = "DsaId";
    }
}
