/*
 * What a cached document database needs besides the document configuration of its stored type
 * (TDto): how a stored object becomes the model that callers get and back, how ids go between
 * TId and the stored text, and how to read a stored object's id, timestamp and update time. The
 * cache time is how long the documents read are kept before they are read again.
 */
namespace Oblatix.CyveTor.Shared.DocumentDb;

public static class DocumentDatabaseWithCachingConfiguration
{
    public static DocumentDatabaseWithCachingConfiguration<TModel, TId, TDto> Create<TModel, TId, TDto>(
        DocumentConfiguration<TDto> documentConfiguration,
        Func<TDto, TModel> castToModel,
        Func<string, TId> getId,
        Func<TModel, TDto> castToDto,
        Func<TId, string> convertIdToDto,
        Func<TDto, TId> getDtoId,
        Func<TDto, RandomSequence> getDtoTimestamp,
        Func<TDto, DateTime?> getDtoUpdated,
        TimeSpan cacheTime)
        where TId : notnull
        => new(documentConfiguration, castToModel, getId, castToDto, convertIdToDto, getDtoId, getDtoTimestamp, getDtoUpdated, cacheTime);
}

public record DocumentDatabaseWithCachingConfiguration<TModel, TId, TDto>(
    DocumentConfiguration<TDto> DocumentConfiguration,
    Func<TDto, TModel> CastToModel,
    Func<string, TId> GetId,
    Func<TModel, TDto> CastToDto,
    Func<TId, string> ConvertIdToDto,
    Func<TDto, TId> GetDtoId,
    Func<TDto, RandomSequence> GetDtoTimestamp,
    Func<TDto, DateTime?> GetDtoUpdated,
    TimeSpan CacheTime)
    where TId : notnull;
