// PropertiesControlVM (namespace CalMAN_Workflow.Controls) is used throughout CalMAN_Workflow without a using line.
global using CalMAN_Workflow.Controls;
// CalAppContext, Localizer and AppUtility (namespace CalAppPlatform) are used by many files without a using line.
global using CalAppPlatform;
