// Namespaces that S's files import but from which they use no type (SettingsControl: the logging
// library under its other name, PE.Logging, of which it uses nothing).
namespace PE.Logging { }
