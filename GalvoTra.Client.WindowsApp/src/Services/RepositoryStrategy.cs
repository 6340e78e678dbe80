/*
 * Defines three options, CreateNew, ReuseEmpty and ConnectExisting, with the implicit values zero,
 * one and two.
 */
namespace GalvoTra.Client.WindowsApp.Services;

public enum RepositoryStrategy
{
    CreateNew,
    ReuseEmpty,
    ConnectExisting
}
