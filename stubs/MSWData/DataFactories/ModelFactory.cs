// Stands in for the maker's MSWData library: only the members the program uses.
namespace MSWData.DataFactories
{
    public static class ModelFactory
    {
        public static MSWEntities getMSWModel()
        {
            return new MSWEntities();
        }
    }
}
