using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Le informazioni generali relative a un assembly sono controllate dal seguente 
// set di attributi. Modificare i valori di questi attributi per modificare le informazioni
// associate a un assembly.
[assembly: AssemblyTitle("Eu.Teltaza.MilleCommons.FhirManager")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("CYROVEL PA")]
[assembly: AssemblyProduct("Eu.Teltaza.MilleCommons.FhirManager")]
[assembly: AssemblyCopyright("Copyright © Teltaza 2016")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Se si imposta ComVisible su false, i tipi in questo assembly non saranno visibili 
// ai componenti COM. Se è necessario accedere a un tipo in questo assembly da 
// COM, impostare su true l'attributo ComVisible per tale tipo specifico.
[assembly: ComVisible(false)]

// Se il progetto viene esposto a COM, il GUID che segue verrà utilizzato per creare l'ID della libreria dei tipi
[assembly: Guid("ae038644-c2a2-4b5a-9358-a87c4d10e54a")]

// Le informazioni sulla versione per un assembly sono costituite dai seguenti quattro valori:
//
//    Versione principale
//    Versione secondaria 
//    Numero di build
//    Revisione
//
[assembly: AssemblyVersion("1.3.1.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
