/*
 * Static read-only queries over the content-guide tables. Each method builds a parameterized SQL
 * string, passes named values to BaseDAL.Query, and maps the rows to DTOs. EAV rows for a chapter
 * are split by whether translation_key is null: GetSimpleEAVData returns the null rows and
 * GetComplexEAVData the non-null rows, so together they cover every joined row exactly once. The
 * chapter lookups skip sections whose deleted_on is set, and the section listing does not apply
 * that filter. The label lookup yields at most one row.
 */
using ValtaTo.DataTransferObjects;
using ValtaTo.Utilities;

namespace ValtaTo.DataLayer;

public class FoundationsGuideDAL : BaseDAL
{
    public static void Initialize(string defaultDatabase)
    {
    }

    /// <summary>
    /// Gets simple EAV Data for foundations guide
    /// </summary>
    /// <param name="chapterID"></param>
    /// <returns></returns>
    public static List<DTO_FoundationsGuideEAVData> GetSimpleEAVData(int chapterID)
    {
        // The inner join to ContentGuideChapter drops EAV rows whose EntityId has no matching
        // chapter. The "translation_key is null" predicate makes this result the exact complement
        // of GetComplexEAVData for the same chapter.
        string SQLstr = @"SELECT cgceavd.[Id]
                                , cgceavd.[EntityId]
                                , cgceavd.[EAVId]
                                , cgceavd.[translation_key] 
                                , cgceavd.[value]
                                from ContentGuideChapter cgc
                                    inner join ContentGuideChapterEAVData cgceavd
                                    on cgc.id = cgceavd.EntityId
                                    where cgceavd.EntityId = @chapterID
                                    and(cgceavd.translation_key is null)";

        // Each dictionary key is the placeholder name without its @ prefix and must match the
        // placeholder in SQLstr.
        Dictionary<string, object> param = new Dictionary<string, object> { { "chapterID", chapterID } };

        return Query<DTO_FoundationsGuideEAVData>(SQLstr, param);
    }

    /// <summary>
    /// Gets complex EAV data for the foundations guide
    /// </summary>
    /// <param name="chapterID"></param>
    /// <returns></returns>
    public static List<DTO_FoundationsGuideEAVData> GetComplexEAVData(int chapterID)
    {
        // Same join and columns as GetSimpleEAVData, but only rows that carry a translation_key
        // are returned.
        string SQLstr = @"SELECT cgceavd.[Id]
                                , cgceavd.[EntityId]
                                , cgceavd.[EAVId]
                                , cgceavd.[translation_key] 
                                , cgceavd.[value]
                                from ContentGuideChapter cgc
                                    inner join ContentGuideChapterEAVData cgceavd
                                    on cgc.id = cgceavd.EntityId
                                    where cgceavd.EntityId = @chapterID
                                    and(cgceavd.translation_key is not null)";

        Dictionary<string, object> param = new Dictionary<string, object> { { "chapterID", chapterID } };

        return Query<DTO_FoundationsGuideEAVData>(SQLstr, param);
    }

    /// <summary>
    /// Gets chapters for Guide
    /// </summary>
    /// <param name="contentGuideId"></param>
    /// <returns></returns>
    public static List<DTO_FoundationsGuideSectionChapterLookup> GetChaptersforFoundationsGuide(int contentGuideId)
    {
        // A chapter is returned only when its section belongs to the requested guide and the
        // section has no deleted_on value. There is no ORDER BY, so callers get rows in whatever
        // order the database returns them.
        string SQLstr = @"Select 
		                        cgscl.[Id]
                                ,cgscl.[SectionId]
                                ,cgscl.[ChapterId]
	                                 from ContentGuideSectionChapterLookup cgscl
                                     inner join ContentGuideSection cgs
                                        on cgscl.SectionId = cgs.Id
                                        where ((cgs.fk_contentGuide = @contentGuideId)
                                        and (cgs.deleted_on is null))";

        Dictionary<string, object> param = new Dictionary<string, object> { { "contentGuideId", contentGuideId } };

        return Query<DTO_FoundationsGuideSectionChapterLookup>(SQLstr, param);
    }

    /// <summary>
    /// Gets Chapters for foundations guide and Section
    /// </summary>
    /// <param name="foundationsGuideId"></param>
    /// <param name="sectionID"></param>
    /// <returns></returns>
    public static List<DTO_FoundationsGuideSectionChapterLookup> GetChaptersForContentGuideAndSection(int foundationsGuideId, int sectionID)
    {
        // Narrows GetChaptersforFoundationsGuide to one section. If the section belongs to another
        // guide or is soft-deleted, the result is an empty list rather than an error.
        string SQLstr = @"Select 
		                        cgscl.[Id]
                                ,cgscl.[SectionId]
                                ,cgscl.[ChapterId]
	                            from ContentGuideSectionChapterLookup cgscl
                                inner join ContentGuideSection cgs
                                    on cgscl.SectionId = cgs.Id
                                    where ( (cgs.fk_contentGuide = @foundationsGuideId)
                                                and (cgs.Id = @sectionID)
						                        and (cgs.deleted_on is null))";

        Dictionary<string, object> param = new Dictionary<string, object>
            {
                { "foundationsGuideId", foundationsGuideId },
                { "sectionID", sectionID }
            };

        return Query<DTO_FoundationsGuideSectionChapterLookup>(SQLstr, param);
    }

    /// <summary>
    /// Gets label translations
    /// </summary>
    /// <param name="labelId"></param>
    /// <returns></returns>
    public static DTO_FoundationsGuideLabel GetLabelTranslations(int? labelId)
    {
        // Returns the English and Spanish text columns for one Translations row.
        string SQLstr = @"SELECT [id]
                                  ,[en]
                                  ,[es]
                              FROM [Translations]
                                WHERE id = @labelId";

        Dictionary<string, object> param = new Dictionary<string, object> { { "labelId", labelId } };

        // FirstOrDefault yields null when no row has that id, so callers must handle a null label.
        return Query<DTO_FoundationsGuideLabel>(SQLstr, param).FirstOrDefault();
    }

    /// <summary>
    /// Gets list of Sections for Foundations Guide
    /// </summary>
    /// <param name="foundationsGuideId"></param>
    /// <returns></returns>
    public static List<DTO_FoundationsGuideSections> GetFoundationsGuideSections(int foundationsGuideId)
    {
        // Unlike the chapter queries, this query has no deleted_on filter, so soft-deleted
        // sections are included in the list.
        string SQLstr = @"SELECT [Id]
                              ,[label]
                              ,[profilepic]
                              ,[color]
                          FROM [ContentGuideSection]
                          WHERE fk_contentGuide = @foundationsGuideId";

        Dictionary<string, object> param = new Dictionary<string, object> { { "foundationsGuideId", foundationsGuideId } };

        return Query<DTO_FoundationsGuideSections>(SQLstr, param);
    }
}
