// Does the logic analyzer application's part with the eyescan plug-in: takes a trigger interface
// by name, hands it the labels, loads a saved setup and prints the trigger and the setup.
// Arguments: interface name, labels XML file, optional saved-setup file.
using System;
using System.IO;
using System.Xml;
using ZenriTia.LogicAnalyzer.ModuleSupport.Eyescan;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: EyescanHost <interface name> <labels XML file> [saved setup file]");
    return 2;
}

IScanQualGUIFactory factory = MELROLOREyescanInterface.MELROLOREyescanInterface.CreateEyescanInterfaceFactory();
IScanQualGUI scanQual = factory.GetScanQualInterface(args[0]);
if (scanQual == null)
{
    Console.Error.WriteLine("Unknown trigger interface: " + args[0]);
    return 1;
}

scanQual.Initialize(File.ReadAllText(args[1]));
if (args.Length > 2)
{
    XmlDocument setup = new XmlDocument();
    setup.Load(args[2]);
    scanQual.LoadSetup(setup.DocumentElement);
}

Console.WriteLine(scanQual.XMLTrigger.OuterXml);
Console.WriteLine(scanQual.SaveSetup().OuterXml);
return 0;
