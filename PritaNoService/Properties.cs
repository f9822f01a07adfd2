using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("PritaNo.Tests")]
