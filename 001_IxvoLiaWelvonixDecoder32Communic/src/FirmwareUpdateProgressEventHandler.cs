/*
 * Declares delegate types for firmware update progress and failure events, both using one argument
 * type.
 */
using System.Diagnostics.CodeAnalysis;


namespace IxvoLia
{
    public delegate void FirmwareUpdateProgressEventHandler(object sender, FirmwareUpdateProgressEventArgs e);
    public delegate void FirmwareUpdateProgressFailedEventHandler(object sender, FirmwareUpdateProgressEventArgs e);
}
