/*
 * Gives the partial FileFilterAnalyser class a public parameterless constructor with an empty
 * body.
 */
namespace GarraLia.DataAccess.DiskAnalyzer
{
    partial class FileFilterAnalyser
    {
        public FileFilterAnalyser()
        {

        }
    }
}
