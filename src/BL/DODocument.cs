/*
 * Holds one invoice document's header fields and its item lines, sums item amounts, and lays the
 * document out as positioned print cells. buildPrintData is the entry point for printing. It
 * splits Items into pages of eight lines. For each page it calls getDocHead for the date, number
 * and customer block, then getPrintItem for every cell of every line, then getDocEnd for that
 * page's amount in digits and figures, the memo and the fixed labels. All positions come from the
 * layout fields at the end of the class, so moving one of them shifts every cell computed from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorriVan.BL
{
    public class DODocument
    {
		  
		  private int documentId;

        public int DocumentId
        {
            get { return documentId; }
            set { documentId = value; }
        }

		private String documentNr;

        public String DocumentNr
        {
            get { return documentNr; }
            set { documentNr = value; }
        }

		private int invoiceType;

        public int InvoiceType
        {
            get { return invoiceType; }
            set { invoiceType = value; }
        }

		private DateTime createDate;

        public DateTime CreateDate
        {
            get { return createDate; }
            set { createDate = value; }
        }
		private String customerNr;

        public String CustomerNr
        {
            get { return customerNr; }
            set { customerNr = value; }
        }
		private String customerName;

        public String CustomerName
        {
            get { return customerName; }
            set { customerName = value; }
        }

		private String customerTaxNr;

        public String CustomerTaxNr
        {
            get { return customerTaxNr; }
            set { customerTaxNr = value; }
        }
		private String customerAddressTel;

        public String CustomerAddressTel
        {
            get { return customerAddressTel; }
            set { customerAddressTel = value; }
        }
		private String customerBankAccountNr;
        public String CustomerBankAccountNr
        {
            get { return customerBankAccountNr; }
            set { customerBankAccountNr = value; }
        }

		private String memo;

        public String Memo
        {
            get { return memo; }
            set { memo = value; }
        }

		private String payee;

        public String Payee
        {
            get { return payee; }
            set { payee = value; }
        }

		private String checker;

        public String Checker
        {
            get { return checker; }
            set { checker = value; }
        }

		/// <summary>
		/// Starts as an empty list so the totals and buildPrintData work on a newly created
		/// document; the setter replaces the whole list.
		/// </summary>
		private List<DODocumentItem> lItems = new List<DODocumentItem>();

        public List<DODocumentItem> Items
        {
            get { return lItems; }
            set { lItems = value; }
        }

		//税率
		private double taxRate;

      public double TaxRate
      {
          get { return taxRate; }
          set { taxRate = value; }
      }

		//价格是否为含税
		private bool includeTax;

        public bool IncludeTax
        {
            get { return includeTax; }
            set { includeTax = value; }
        }
		//是否开出发票
		private bool issued;

      public bool Issued
      {
          get { return issued; }
          set { issued = value; }
      }

      /// <summary>
      /// Adds getValueIncTax of every line through NumberUtil.add; an empty Items list gives 0.
      /// </summary>
      public double getTotalValueIncTax()
      {
          double re = 0;
          foreach (DODocumentItem doItem in Items)
          {
              re = NumberUtil.add(re, doItem.getValueIncTax());
          }
          return re;
      }

      /// <summary>
      /// Same accumulation as getTotalValueIncTax, using each line's getValueExTax.
      /// </summary>
      public double getTotalValueExTax()
      {
          double re = 0;
          foreach (DODocumentItem doItem in Items)
          {
              re = NumberUtil.add(re, doItem.getValueExTax());
          }
          return re;
      }

      /// <summary>
      /// Adds each line's stored Tax value rather than deriving tax from a rate.
      /// </summary>
      public double getTotalTax()
      {
          double re = 0;
          foreach (DODocumentItem doItem in Items)
          {
              re = NumberUtil.add(re, doItem.Tax);
          }
          return re;
      }

      /// <summary>
      /// Returns one PrintData per page of at most eight lines, each with its own header and
      /// footer; an empty Items list gives an empty result. Example: 19 items give times 2 and mod
      /// 3, so 3 pages holding items 0-7, 8-15 and 16-18.
      /// </summary>
      public List<PrintData> buildPrintData(int PageHeight, int PageWidth, string printerName, int leftOffset, int topOffset)
      {
          List<PrintData> printData = new List<PrintData>();

          int times = Items.Count / 8;
          int mod = Items.Count % 8;
          int pages = mod == 0 ? times : times + 1;
          int lineNo = 0;
          // thMoney is reset for every page, so each footer shows only the including-tax value of
          // the lines on that page, not the document total.
          double thMoney = 0;
          for (int i = 0; i < pages; i++)
          {
              PrintData pd = new PrintData(PageHeight, PageWidth, printerName, leftOffset, topOffset);
              pd = getDocHead(pd);//掐头
              // Resetting lineNo puts each page's first line back on the top row position in
              // getPrintItem.
              lineNo = 0;
              thMoney = 0;
              // True only for a final partial page: with 19 items, page i=2 gives 24 > 19, so the
              // loop stops at index 18. A full last page, as with 16 items, takes the else branch.
              if (8 * (i + 1) > Items.Count)
              {
                  for (int j = 8 * i; j < Items.Count; j++)
                  {
                      thMoney = NumberUtil.add(thMoney, Items[j].getValueIncTax());
                      // Eight cells per line, one for each column case in getPrintItem.
                      for (int k = 0; k < 8; k++)
                      {
                          pd.Items.Add(getPrintItem(lineNo, j, k));
                      }
                      lineNo++;
                  }
              }
              else
              {
                  for (int j = 8 * i; j < 8 * (i + 1); j++)
                  {
                      thMoney = NumberUtil.add(thMoney, Items[j].getValueIncTax());
                      for (int k = 0; k < 8; k++)
                      {
                          pd.Items.Add(getPrintItem(lineNo, j, k));
                      }
                      lineNo++;
                  }
              }
              pd = getDocEnd(pd, thMoney);//去尾
              printData.Add(pd);
          }
          return printData;
      }

      /// <summary>
      /// Builds cell xNum (0-7) of line j in row lineNo of the current page. Each column's X is
      /// itemX plus the widths of the columns to its left, giving X = 300, 650, 830, 995, 1145,
      /// 1305, 1515 and 1635 for columns 0-7. An xNum outside 0-7 returns a cell with only Y set.
      /// </summary>
      private PrintItem getPrintItem(int lineNo, int j, int xNum)
      {
          PrintItem pi = new PrintItem();
          // Example: the first row (lineNo 0) sits at -890 - 110 - 140 = -1140 and the eighth
          // (lineNo 7) at -1630, each row 70 further down.
          pi.Y = originY - 110 - 70 * (lineNo + 2);
          switch (xNum)
          {
              case 0:
                  pi.X = itemX;
                  pi.Data = this.Items[j].ProductName;
                  pi.Width = 350;
                  break;
              case 1:
                  pi.X = itemX + 350;
                  pi.Data = this.Items[j].Spec;
                  pi.Width = 180;
                  break;
              case 2:
                  pi.X = itemX + 350 + 180;
                  pi.Data = this.Items[j].Unit;
                  pi.Width = 165;
                  break;
              case 3:
                  pi.X = itemX + 350 + 180 + 165;
                  // Discount lines print no quantity or unit price, while their amount, rate and
                  // tax columns are still filled.
                  if (this.Items[j].IsDiscountLine)
                  {
                      pi.Data = "";
                  }
                  else
                  {
                      // The "#.00" custom format keeps two decimals and drops a zero integer part,
                      // so 12.5 prints as "12.50" and 0.5 as ".50".
                      pi.Data = this.Items[j].Quantity.ToString("#.00");
                  }
                  pi.Width = 150;
                  pi.Align = PrintItem.Alignment.RIGHT;
                  break;
              case 4:
                  pi.X = itemX + 350 + 180 + 165 + 150;
                  if (this.Items[j].IsDiscountLine)
                  {
                      pi.Data = "";
                  }
                  else
                  {
                      pi.Data = this.Items[j].getExPrice().ToString("#.00");
                  }
                  pi.Width = 160;
                  pi.Align = PrintItem.Alignment.RIGHT;
                  break;
              case 5:
                  pi.X = itemX + 350 + 180 + 165 + 150 + 160;
                  pi.Data = this.Items[j].getValueExTax().ToString("#.00");
                  pi.Width = 210;
                  pi.Align = PrintItem.Alignment.RIGHT;
                  break;
              case 6:
                  pi.X = itemX + 350 + 180 + 165 + 150 + 160 + 210;
                  pi.Data = this.Items[j].TaxRate.ToString();
                  pi.Width = 120;
                  pi.Align = PrintItem.Alignment.RIGHT;
                  break;
              case 7:
                  pi.X = itemX + 350 + 180 + 165 + 150 + 160 + 210 + 120;
                  pi.Data = this.Items[j].Tax.ToString("#.00");
                  pi.Width = 210;
                  pi.Align = PrintItem.Alignment.RIGHT;
                  break;
          }

          return pi;
      }
      /// <summary>
      /// Adds the footer cells for one page: each digit of thMoney passed through
      /// Currency.GetChinese, the amount in figures, the memo, and two rows of fixed label text.
      /// </summary>
      private PrintData getDocEnd(PrintData data, double thMoney)
      {
          PrintItem pi = null;
          // Splits the default ToString text at the point. A whole amount such as 120 yields one
          // part, so reading thArr[1] throws and the catch leaves the fractional digits as "00".
          string[] thArr = thMoney.ToString().Split('.');
          int idx = 0;
          string dxzx = thArr[0];
          string dxzx1 = "00";
          try
          {
              dxzx1 = thArr[1];
          }
          catch (IndexOutOfRangeException) { }

          // Walks the integer digits from last to first; the first character of the suffix
          // starting at j is the digit at j. With 1234.5, the digits 4, 3, 2 and 1 land at X 1255,
          // 1174, 1093 and 1012, each 81 further left.
          for (int j = dxzx.Length - 1; j >= 0; j--)
          {
              pi = new PrintItem();
              string dx = dxzx.Substring(j);
              string dx1 = "";
              if (dx.Length > 1)
              {
                  dx1 = dx.Substring(0, 1);
              }
              else
              {
                  dx1 = dx;
              }
              pi.Data = Currency.GetChinese(Convert.ToChar(dx1));
              pi.X = totalX - idx * 81;
              pi.Y = totalY;
              pi.Width = 40;

              data.Items.Add(pi);
              idx++;
          }
          idx = 0;
          // Fractional digits go right of totalX in reading order. For 1234.5 the single digit 5
          // sits at 1336; for "00" the two zeros sit at 1336 and 1417.
          for (int j = 0; j < dxzx1.Length; j++)
          {
              pi = new PrintItem();
              string dx = dxzx1.Substring(j);
              string dx1 = "";
              if (dx.Length > 1)
              {
                  dx1 = dx.Substring(0, 1);
              }
              else
              {
                  dx1 = dx;
              }
              pi.Data = Currency.GetChinese(Convert.ToChar(dx1));
              pi.X = totalX + (idx + 1) * 81;
              pi.Y = totalY;
              pi.Width = 40;

              data.Items.Add(pi);
              idx++;
          }
          
          pi = new PrintItem();
          // The total in figures is printed at totalX + 365 = 1620.
          pi.Data = thMoney.ToString("#.00");
          pi.X = totalX + 365;
          pi.Y = totalY;
          pi.Width = 200;

          data.Items.Add(pi);

          pi = new PrintItem();
          pi.Data = Memo;
          pi.X = originX;
          pi.Y = totalY - 70;
          pi.Width = 1210;

          data.Items.Add(pi);

          // Two label rows 100 apart at totalY - 160 (-1850) and totalY - 260 (-1950), each with a
          // cell at originX and one at originX1; the text is fixed and not taken from the
          // document.
          for (int i = 0; i < 2; i++)
          {
              pi = new PrintItem();
              if (i == 0)
              {
                  pi.Data = "名称";
                  pi.Y = totalY - 80 - 80;
              }
              else
              {
                  pi.Data = "地址电话";
                  pi.Y = totalY - 80 - 80 - 100;
              }

              pi.X = originX;
              pi.Width = 430;
              data.Items.Add(pi);

              pi = new PrintItem();
              if (i == 0)
              {
                  pi.Data = "税号税号税号";
                  pi.Y = totalY - 80 - 80;
              }
              else
              {
                  pi.Data = "开户行及帐号";
                  pi.Y = totalY - 80 - 80 - 100;
              }

              pi.X = originX1;
              pi.Width = 430;
              data.Items.Add(pi);
          }
          


          return data;
      }
      /// <summary>
      /// Adds the header cells: year, month and day of CreateDate at fixed X positions on Y -495,
      /// the document number at (1500, -530), then the customer block anchored at originX, originX1
      /// and originY.
      /// </summary>
      private PrintData getDocHead(PrintData data)
      {
          PrintItem pi = null;
          pi = new PrintItem();
          pi.Data = CreateDate.ToString("yyyy");
          pi.X = 1015;
          pi.Y = -495;
          pi.Width = 100;
          data.Items.Add(pi);

          pi = new PrintItem();
          pi.Data = CreateDate.ToString("MM");
          pi.X = 1190;
          pi.Y = -495;
          pi.Width = 50;
          data.Items.Add(pi);

          pi = new PrintItem();
          pi.Data = CreateDate.ToString("dd");
          pi.X = 1320;
          pi.Y = -495;
          pi.Width = 50;
          data.Items.Add(pi);

          pi = new PrintItem();
          pi.Data = DocumentNr;
          pi.X = 1500;
          pi.Y = -530;
          pi.Width = 350;
          data.Items.Add(pi);
          

          //购货单位
          for (int i = 0; i < 2; i++)
          {
              pi = new PrintItem();
              if (i == 0)
              {
                  pi.Data = CustomerName;
              }
              else
              {
                  pi.Data = CustomerAddressTel;
              }

              // Two rows 80 apart starting at originY. The left column holds name then
              // address/phone, the right column tax number then bank account.
              pi.X = originX;
              pi.Y = originY - i * 80;
              pi.Width = 440;
              data.Items.Add(pi);

              pi = new PrintItem();
              if (i == 0)
              {
                  pi.Data = CustomerTaxNr;
              }
              else
              {
                  pi.Data = CustomerBankAccountNr;
              }

              pi.X = originX1;
              pi.Y = originY - i * 80;
              pi.Width = 440;
              data.Items.Add(pi);
          }

          return data;
      }

      /// <summary>
      /// Layout anchors shared by the print methods. originX and originX1 are the two columns of
      /// the customer and label blocks, originY is the first customer row, itemX is the first item
      /// column, and totalX and totalY place the footer amount. Later rows and the footer get more
      /// negative Y values.
      /// </summary>
      private int originX = 650;
      private int originY = -890;
      private int originX1 = 1400;
      private int itemX = 300;
      private int totalX = 1255;
      private int totalY = -1690;
    }
}
