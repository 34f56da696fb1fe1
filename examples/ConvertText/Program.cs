/*
 * Converts plain text from standard input into RTF in Arial, size 10.
 */
using Ixtevo.Objectif.Components.DocumentComposerComponent.WelreRia;
using System;

Console.Write(RtfConverter.ConvertFromPlainText(Console.In.ReadToEnd(), "Arial", 10));
