/*
 * Registers Mac file system services, with the photo library enumerators exposed by their concrete
 * types.
 */
using Amazon.CloudDrive.Services.FileSystem;
using Autofac;

namespace Amazon.CloudDrive.Config
{
    internal class FileSystemModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<MacSystemFileIdentifier>().As<ISystemFileIdentifier>();
            // Only extended attributes is a singleton; the others, including both enumerators, are
            // created anew on each resolve.
            builder.RegisterType<ExtendedFileAttributes>().As<IExtendedFileAttributes>().SingleInstance();
            builder.RegisterType<PhotoLibraryEnumerator>().As<PhotoLibraryEnumerator>();
            builder.RegisterType<PhotoLibraryFallbackEnumerator>().As<PhotoLibraryFallbackEnumerator>();
            builder.RegisterType<FileSystemEnumeratorResolver>().As<IFileSystemEnumeratorResolver>();

            base.Load(builder);
        }
    }
}
