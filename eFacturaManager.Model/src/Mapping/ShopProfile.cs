/*
 * Registers the AutoMapper maps that turn API payloads into the model's stored records.
 */
using AutoMapper;
using eFacturaManager.Model.DTOs;

namespace eFacturaManager.Model.Mapping
{
    using EFactura;
    public class ShopProfile : Profile
    {
        public ShopProfile()
        {

            // No member rules here: AutoMapper copies Mesaj members onto ApiInvoiceRecord by
            // matching names. Renaming either side quietly stops that field being filled.
            CreateMap<Mesaj, ApiInvoiceRecord>();

            // Flattens the nested general-data and registered-office sections into TaxPayerRecord
            // columns. ReverseMap also registers the opposite direction.
            CreateMap<TaxPayerInfoDTO, TaxPayerRecord>()
            .ForMember(dest => dest.Denumire, opt => opt.MapFrom(src => src.date_generale.denumire))
            .ForMember(dest => dest.CUI, opt => opt.MapFrom(src => src.date_generale.cui))
            .ForMember(dest => dest.NrRegCom, opt => opt.MapFrom(src => src.date_generale.nrRegCom))
            .ForMember(dest => dest.Adresa, opt => opt.MapFrom(src => src.date_generale.adresa))
            .ForMember(dest => dest.Localitate, opt => opt.MapFrom(src => src.adresa_sediu_social.sdenumire_Localitate))
            .ForMember(dest => dest.Judet, opt => opt.MapFrom(src => src.adresa_sediu_social.sdenumire_Judet))
            .ForMember(dest => dest.CodJudet, opt => opt.MapFrom(src => src.adresa_sediu_social.scod_JudetAuto))
            .ForMember(dest => dest.Tara, opt => opt.MapFrom(src => src.adresa_sediu_social.stara))
            .ReverseMap();



        }
    }
}
