using System;
using System.IO;
using System.Xml;
using ZalviVel;
using ZalviVel.Cube;

// Runs a cube definition over an XML data file and prints the <rdData> document.
// Usage: dotnet run --project example -- <data.xml> <cube.xml>
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: Example <data.xml> <cube.xml>");
    return 1;
}

XmlDocument xmlDefinition = new XmlDocument();
xmlDefinition.Load(args[1]);
XolapCellSet xcs = new XolapCellSet();
XmlDocument xmlCube = null;
FileStream fsData = new FileStream(args[0], FileMode.Open, FileAccess.Read);
new InfoCube().GetXolapData(xmlDefinition.DocumentElement, ref xcs, fsData, ref xmlCube, null);

using (XmlWriter xw = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
    xmlCube.Save(xw);
Console.WriteLine();
return 0;
