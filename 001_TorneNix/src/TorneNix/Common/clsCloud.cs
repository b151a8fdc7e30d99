/*
 * Turns sale data into JSON and posts it to a cloud address read from the INI file.
 * URL_Update_Send and URL_Approval_Send each build a tree of dictionaries, lists and strings. Each
 * hands that tree, with a path segment, to url_Send, which serializes it, posts it and reduces the
 * outcome to a bool. Nothing is kept between calls, and the address is read again for each send.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace TorneNix.Common
{
    /// <summary>
    /// Sends items and approvals to the cloud service (address in Pharmpay.ini, [캣포스 설정]
    /// 클라우드주소) as JSON. The service answers "OK" when it kept the data.
    /// </summary>
    class clsCloud
    {
        /// <summary>
        /// One item with its stock: count is the stock's size, minus "1" when the stock is negative.
        /// </summary>
        public static bool URL_Update_Send(string bizno, string barcode, string stdcode, string goodsname, string splname, string count, string in_unit, string my_unit, string minus)
        {
            // Every value goes out as a JSON string, including count and prices, exactly as the
            // caller formatted it.
            Dictionary<string, object> item = new Dictionary<string, object>();
            item["bizno"] = bizno;
            item["barcode"] = barcode;
            item["stdcode"] = stdcode;
            item["goodsname"] = goodsname;
            item["splname"] = splname;
            item["count"] = count;
            item["in_unit"] = in_unit;
            item["my_unit"] = my_unit;
            item["minus"] = minus;

            return url_Send("item", item);
        }

        /// <summary>
        /// One approval of the terminal with its products and prescriptions, under the pharmacy's
        /// business number.
        /// </summary>
        public static bool URL_Approval_Send(string salecasher, string customer, string otcamt, string vatamt, string disamt, clsProduct[] products, string etcamt, string divapp,
            string apprno, string catno, string cardno, string termno, string apprdt, clsPres[] presData, string cardname)
        {
            List<Dictionary<string, object>> productList = new List<Dictionary<string, object>>();
            // A null products or presData array throws here, outside url_Send's catch, so the
            // exception reaches the caller and nothing is sent; an empty array becomes an empty
            // JSON array.
            foreach (clsProduct product in products)
            {
                Dictionary<string, object> p = new Dictionary<string, object>();
                p["barcode"] = product.barcode;
                p["saleamt"] = product.saleamt;
                p["price"] = product.price;
                p["qty"] = product.qty;
                p["modify"] = product.modify;
                productList.Add(p);
            }

            List<Dictionary<string, object>> presList = new List<Dictionary<string, object>>();
            foreach (clsPres pres in presData)
            {
                Dictionary<string, object> p = new Dictionary<string, object>();
                p["serpres"] = pres.serpres;
                p["indate"] = pres.inDate;
                p["inno"] = pres.inNo;
                p["customer"] = pres.customer;
                p["totamt"] = pres.totamt;
                presList.Add(p);
            }

            Dictionary<string, object> appr = new Dictionary<string, object>();
            // The business number comes from the shared field filled at service start, not from
            // the arguments.
            appr["bizno"] = clsCommon.bizno;
            appr["salecasher"] = salecasher;
            appr["customer"] = customer;
            appr["otcamt"] = otcamt;
            appr["vatamt"] = vatamt;
            appr["disamt"] = disamt;
            appr["etcamt"] = etcamt;
            appr["divapp"] = divapp;
            appr["apprno"] = apprno;
            appr["catno"] = catno;
            appr["cardno"] = cardno;
            appr["cardname"] = cardname;
            appr["termno"] = termno;
            appr["apprdt"] = apprdt;
            appr["products"] = productList;
            appr["presdata"] = presList;

            return url_Send("approval", appr);
        }

        private static bool url_Send(string path, Dictionary<string, object> data)
        {
            try
            {
                clsINI clsINICls = new clsINI(clsCommon.ini_Path());
                // TrimEnd keeps the joining slash single: a configured address ending in '/api/'
                // yields '…/api/item', not '…/api//item'.
                string strUrl = clsINICls.Read("클라우드주소", "캣포스 설정").TrimEnd('/') + "/" + path;

                using (WebClient client = new WebClient())
                {
                    // UTF-8 on both the client and the Content-Type header keeps Korean item and
                    // card names intact in the body.
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                    string strResult = client.UploadString(strUrl, "POST", new JavaScriptSerializer().Serialize(data));
                    // Only the exact reply OK, after trimming whitespace such as a trailing line
                    // break, counts as success; any other text returns false without logging.
                    return strResult.Trim().Equals("OK");
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unreachable host or an HTTP error status that
                // WebClient raises as WebException, is logged and reported as false, so callers
                // never see an exception from the send itself.
                clsCommon.errlog_Write("클라우드 전송 오류 - " + ex.Message);
                return false;
            }
        }
    }
}
