/*
 * Serves lookup data from a memory cache: lists read from JSON files under ./Resource/Data, and
 * provinces, districts and wards read from the database. Each method builds a cache key from a
 * Constants prefix. On a miss, it loads the data inside GetOrCreate and maps it with AutoMapper,
 * so only the first call reads the file or the database. None of the entries is given an
 * expiration.
 */
using AutoMapper;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Garvilor.User.Base;
using Garvilor.User.Infrastructure.Data;
using Garvilor.User.Service.ActionResult;
using Garvilor.User.Service.Model;
using Garvilor.User.Service.Service.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Garvilor.User.Service.Service
{
    public class CommonService : ServiceBase, ICommonService
    {
        private readonly IMemoryCache _memoryCache;
        public CommonService(GarvilorContext context, IMapper mapper, IMemoryCache memoryCache) : base(context, mapper)
        {
            _memoryCache = memoryCache;
        }

        public GarvilorActionResult GetDataValues<T>(string fileName)
        {
            // GetFullPath resolves "../" segments, so checking the prefix after combining rejects
            // names such as "../x" that would point outside the data folder.
            var baseFolder = Path.GetFullPath("./Resource/Data/");
            var filePath = Path.GetFullPath(Path.Combine(baseFolder, fileName + ".json"));
            if (!filePath.StartsWith(baseFolder, StringComparison.Ordinal))
            {
                return GarvilorActionResultUtil.BadRequest();
            }

            var key = Constants.CACHE_KEY_RESOURCE_FILE + "_" + fileName;
            // A missing or unreadable file makes StreamReader throw inside the factory, so nothing
            // is cached and the exception reaches the caller.
            var result = _memoryCache.GetOrCreate(key, entry => {
                using var reader = new StreamReader(filePath);
                return JsonConvert.DeserializeObject<List<T>>(reader.ReadToEnd());
            });

            return new GarvilorActionResult { StatusCode = HttpStatusCode.OK, Data = result };
        }

        public GarvilorActionResult GetProvinces()
        {
            var key = Constants.CACHE_KEY_DATABASES + "_provinces";
            var rs = _memoryCache.GetOrCreate(key, entry => {
                // ToList runs the query once; the cached ProjectTo result then works over that
                // in-memory list, sorted by Ordering descending and then by Name.
                var q = _context.Provinces.OrderByDescending(x => x.Ordering).ThenBy(x => x.Name).ToList().AsQueryable();
                return _mapper.ProjectTo<ProvinceModel>(q);
            });

            return new GarvilorActionResult { Data = rs };
        }

        public GarvilorActionResult GetDistricts(string provinceId)
        {
            var key = Constants.CACHE_KEY_DATABASES + "_districts_province";
            var rs = _memoryCache.GetOrCreate(key, entry => {
                // All districts are loaded once and grouped by ProvinceId, so one cache entry
                // serves every province.
                return _context.District.ToList()
                        .GroupBy(x => x.ProvinceId)
                        .ToDictionary(p => p.Key, p =>
                        {
                            return _mapper.ProjectTo<DistrictModel>(p.AsQueryable());
                        });
            });

            // An unknown or absent province id gives an empty list; ToList copies the cached
            // projection into a new list on each call.
            return new GarvilorActionResult { Data = rs.ContainsKey(provinceId) ? rs[provinceId].ToList() : new List<DistrictModel>() };
        }

        public GarvilorActionResult GetDistricts()
        {
            var key = Constants.CACHE_KEY_DATABASES + "_districts";
            var rs = _memoryCache.GetOrCreate(key, entry => {
                // Caches the full district list, separate from the per-province dictionary above.
                var q = _context.District.ToList().AsQueryable();
                return _mapper.ProjectTo<DistrictModel>(q);
            });

            return new GarvilorActionResult { Data = rs };
        }

        public GarvilorActionResult GetWards(string districtId)
        {
            var key = Constants.CACHE_KEY_DATABASES + "_wardss";
            var rs = _memoryCache.GetOrCreate(key, entry => {
                // Follows the same pattern as the per-province districts, grouping wards by
                // DistrictId so one entry serves every district.
                return _context.Wards.ToList()
                        .GroupBy(x => x.DistrictId)
                        .ToDictionary(p => p.Key, p =>
                        {
                            return _mapper.ProjectTo<WardModel>(p.AsQueryable());
                        });
            });

            // An unknown district id gives an empty list.
            return new GarvilorActionResult { Data = rs.ContainsKey(districtId) ? rs[districtId].ToList() : new List<WardModel>() };
        }
    }
}
