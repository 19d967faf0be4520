/*
 * Featured mod entries and the curated lists that hold them. Each list has nullable created,
 * updated, published and archived times, a pinned flag and its items. Each item summarizes a mod
 * along with editor-written title and description.
 */
using System;
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Contracts.Service.Mods.Models
{
    public class FeaturedModsItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public ulong Size { get; set; }
        public string Author { get; set; }
        /// <summary>
        /// Nullable, unlike Mod.Rating, so a featured item can carry no rating at all.
        /// </summary>
        public int? Rating { get; set; }
        public string DisplayName { get; set; }
        public string EditorTitle { get; set; }
        public ulong InstalledCount { get; set; }
        public string ShortDescription { get; set; }
        public string EditorDescription { get; set; }
        public string Cover { get; set; }
    }
    
    [Preserve]
    public class FeaturedModsList
    {
        [Preserve] public int Id { get; set; }
        [Preserve] public string DisplayName { get; set; }
        [Preserve] public DateTime? Created { get; set; }
        [Preserve] public DateTime? Updated { get; set; }
        [Preserve] public DateTime? Published { get; set; }
        [Preserve] public DateTime? Archived { get; set; }
        [Preserve] public bool Pinned { get; set; }
        /// <summary>
        /// Items of this list. It stays null until assigned, because no constructor initializes it.
        /// </summary>
        [Preserve] public List<FeaturedModsItem> Mods { get; set; }
    }
}
