/*
 * Gives COM clients two identifying strings: GetFabricante returns a constant and GetVersao builds
 * one from the executing assembly's version. The class also declares the version.dll entry points
 * GetFileVersionInfo and VerQueryValue and a sequential layout for a fixed file-information block.
 * With no ProgId attribute, COM registration uses the full type name.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security;
using System.Security.Permissions;
using System.Xml.Serialization;

namespace MetodosCSharpVFP
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class MetodosRegistro
    {

        /// <summary>
        /// GetFileVersionInfo copies a file's version resource into lpData; VerQueryValue then
        /// returns a pointer and a length for a named sub-block inside that buffer.
        /// </summary>
        [DllImport("version.dll")]
        static extern long GetFileVersionInfo(
           string lptstrFilename,
           long dwHandle,
           long dwLen,
           ref byte[] lpData);

        [DllImport("version.dll")]
        static extern int VerQueryValue(
           byte[] pBlock,
           string lpSubBlock,
           ref IntPtr lplpBuffer,
           ref uint puLen);

        /// <summary>
        /// Sequential layout keeps the fields in declaration order with no reordering, so their
        /// order and sizes must match the native block they are read from.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        protected struct VS_FIXEDFILEINFO
        {
            public int dwSignature;
            public int dwStrucVersion;
            public short wFileVersionMS;
            public short wFileVersionLS;
            public short wFileVersionMSMS;
            public short wFileVersionMSLS;
            public short wFileVersionLSMS;
            public short wFileVersionLSLS;
            public short wProductVersionMS;
            public short wProductVersionLS;
            public short wProductVersionMSMS;
            public short wProductVersionMSLS;
            public short wProductVersionLSMS;
            public short wProductVersionLSLS;
            public int dwFileFlagsMask;
            public int dwFileFlags;
            public int dwFileOS;
            public int dwFileType;
            public int dwFileSubtype;
            public int dwFileDateMS;
            public int dwFileDateLS;
        }

        // Fabricante de aplicativos utilizadores da Dll
        [SecuritySafeCritical]
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        [Description("Retorna a identificação do Fabricante do aplicativo se registrado, se não retorna em branco")]
        public string GetFabricante(int Id)
        {
            return "MetodosCSharpVFP";
        }

        // Versão do aplicativo utilizador da Dll
        [Description("Retorna o número da versão do aplicativo se registrado, se não retorna em branco")]
        public string GetVersao(int Id)
        {
            Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return "ACBr_NFe: " + version.Major + "." + version.Minor + "." + version.Build + "." + version.Revision;
        }
    }
}
