using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using AppStoreServiceDtos;
using Xunit;

namespace Foundation.Tests.AppStoreServiceDtos
{
    public class ProductListSerializationTests
    {
        [Fact]
        public void ProductList_RoundTripsThroughDataContractSerializer_AsTheAppStoreClientReadsIt()
        {
            var industry = new IndustryDto { Id = 3, Name = "Electrical" };
            industry.SecondaryIndustries.Add(new SecondaryIndustryDto { Id = 31, Name = "Panels" });
            var product = new ProductDto
            {
                Id = 7,
                ProductId = "pipe-marker",
                Version = "2.1",
                PurchaseType = PurchaseType.Paid,
                ReleaseDate = new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc),
                TitleString = "Pipe Marker",
                BundelIds = new[] { "b1" },
            };
            product.ProductMetadata.Industries.Add(industry);
            // The second product keeps its defaults, so its PurchaseType reads back as Free.
            var products = new List<ProductDto> { product, new ProductDto { Id = 8, ProductId = "free-app" } };

            var serializer = new DataContractSerializer(typeof(IEnumerable<ProductDto>));
            var stream = new MemoryStream();
            serializer.WriteObject(stream, products);
            stream.Position = 0;
            var read = ((IEnumerable<ProductDto>)new DataContractSerializer(typeof(IEnumerable<ProductDto>)).ReadObject(stream)).ToList();

            Assert.Equal(2, read.Count);
            Assert.Equal("pipe-marker", read[0].ProductId);
            // PackageId, read through IPackageDto, returns the same value as ProductId.
            Assert.Equal("pipe-marker", ((IPackageDto)read[0]).PackageId);
            Assert.Equal(PurchaseType.Paid, read[0].PurchaseType);
            Assert.Equal(PurchaseType.Free, read[1].PurchaseType);
            Assert.Equal(product.ReleaseDate, read[0].ReleaseDate);
            Assert.Equal(new[] { "b1" }, read[0].BundelIds);
            Assert.Equal("Panels", read[0].ProductMetadata.Industries.Single().SecondaryIndustries.Single().Name);
        }
    }
}
