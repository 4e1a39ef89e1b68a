/*
 * Produces the cell content wrapper around a given entity for grid cells.
 */
namespace PrintEngine.UDF;

public interface ICellContentWrapperFactory
{
    ICellContentWrapper WrapEntity(EntityBase entity);
}
