// net10's BCL adds attributes and types that did not exist on Xamarin.Mac; these aliases keep the names the code means.
global using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;
global using AllowNullAttribute = NullGuard.AllowNullAttribute;
global using nfloat = System.Runtime.InteropServices.NFloat;
