-- Sample store database for the SQL Server stand-in: sales of two branches and the stock and prices
-- that the procedure LX_FAST_SELLER_GERA_CSV_ESTOQUE reads. Dates are relative to the load time.
-- Branch 000001 has the latest sale. With 30 days and a stock of at least 2, its SKUs by product,
-- colour and size are P001-AZ-M, P002-PR-40 and P003-BR-U; left out are P001-AZ-G (that size not
-- sold), P004 (sold 60 days ago), P005 (stock 1) and P006 (sold only at branch 000002).
CREATE TABLE LOJA_VENDA (
    CODIGO_FILIAL VARCHAR(6) NOT NULL,
    TICKET        VARCHAR(8) NOT NULL,
    DATA_VENDA    DATETIME   NOT NULL
)
GO
CREATE TABLE LOJA_VENDA_ITEM (
    CODIGO_FILIAL VARCHAR(6)  NOT NULL,
    TICKET        VARCHAR(8)  NOT NULL,
    PRODUTO       VARCHAR(12) NOT NULL,
    COR           VARCHAR(4)  NOT NULL,
    TAMANHO       VARCHAR(4)  NOT NULL,
    QTDE          INT         NOT NULL
)
GO
CREATE TABLE ESTOQUE_FILIAL (
    CODIGO_FILIAL VARCHAR(6)  NOT NULL,
    PRODUTO       VARCHAR(12) NOT NULL,
    COR           VARCHAR(4)  NOT NULL,
    TAMANHO       VARCHAR(4)  NOT NULL,
    QTDE          INT         NOT NULL
)
GO
CREATE TABLE PRODUTO_PRECO (
    PRODUTO VARCHAR(12)   NOT NULL,
    PRECO   DECIMAL(10,2) NOT NULL
)
GO
INSERT INTO LOJA_VENDA (CODIGO_FILIAL, TICKET, DATA_VENDA) VALUES
    ('000001', 'T0001', DATEADD(DAY, -1, GETDATE())),
    ('000001', 'T0002', DATEADD(DAY, -10, GETDATE())),
    ('000001', 'T0003', DATEADD(DAY, -60, GETDATE())),
    ('000001', 'T0004', DATEADD(DAY, -5, GETDATE())),
    ('000002', 'T0001', DATEADD(DAY, -3, GETDATE()))
GO
INSERT INTO LOJA_VENDA_ITEM (CODIGO_FILIAL, TICKET, PRODUTO, COR, TAMANHO, QTDE) VALUES
    ('000001', 'T0001', 'P001', 'AZ', 'M', 1),
    ('000001', 'T0001', 'P002', 'PR', '40', 1),
    ('000001', 'T0002', 'P003', 'BR', 'U', 2),
    ('000001', 'T0003', 'P004', 'BR', 'U', 1),
    ('000001', 'T0004', 'P005', 'VM', '42', 1),
    ('000002', 'T0001', 'P006', 'PR', 'U', 1)
GO
INSERT INTO ESTOQUE_FILIAL (CODIGO_FILIAL, PRODUTO, COR, TAMANHO, QTDE) VALUES
    ('000001', 'P001', 'AZ', 'M', 5),
    ('000001', 'P001', 'AZ', 'G', 3),
    ('000001', 'P002', 'PR', '40', 4),
    ('000001', 'P003', 'BR', 'U', 10),
    ('000001', 'P004', 'BR', 'U', 7),
    ('000001', 'P005', 'VM', '42', 1),
    ('000001', 'P006', 'PR', 'U', 6),
    ('000002', 'P006', 'PR', 'U', 9),
    ('000002', 'P001', 'AZ', 'M', 2)
GO
INSERT INTO PRODUTO_PRECO (PRODUTO, PRECO) VALUES
    ('P001', 59.90), ('P002', 129.90), ('P003', 39.90), ('P004', 9.90), ('P005', 299.90), ('P006', 19.90)
