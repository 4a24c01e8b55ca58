-- 产品目录与客户产品余额（ProductManager、回调类）
-- table: global_company_product
-- name: load_type_by_flag
SELECT * FROM product_type WHERE flag = @flag AND #visible_type ORDER BY orderindex;
-- name: load_product_by_type
SELECT * FROM (SELECT i.*, t.type_name, t.flag FROM product_info i INNER JOIN product_type t ON i.typeid = t.typeid) x
WHERE typeid = @typeid AND #visible_type
ORDER BY CASE WHEN '#order' = 'product_flag ASC' THEN product_flag ELSE 0 END, orderindex;
-- name: load_value_add_product_for_customer
SELECT i.*, t.type_name FROM product_info i INNER JOIN product_type t ON i.typeid = t.typeid
WHERE t.flag = 1 AND i.visible_type IN (4,5,6,7) ORDER BY t.orderindex, i.orderindex;
-- name: load_value_add_product_for_customer_by_type
SELECT i.*, t.type_name FROM product_info i INNER JOIN product_type t ON i.typeid = t.typeid
WHERE t.flag = 1 AND i.typeid = @typeid AND i.visible_type IN (4,5,6,7) ORDER BY i.orderindex;
-- name: load_product_by_flag_for_customer
SELECT i.*, t.type_name FROM product_info i INNER JOIN product_type t ON i.typeid = t.typeid
WHERE t.flag = @flag AND i.for_set_agent = 0 AND i.visible_type IN (4,5,6,7) ORDER BY t.orderindex, i.orderindex;
-- name: load_base_price_tree_by_product
SELECT productid, scale, MIN(price) AS price FROM product_price WHERE productid = @productid AND #visible_type GROUP BY productid, scale ORDER BY scale;
-- name: load_price_tree_by_product
SELECT productid, scale, MIN(price) AS price FROM product_price WHERE productid = @productid AND #visible_type GROUP BY productid, scale ORDER BY scale;
-- name: load_price_by_product
SELECT * FROM product_price WHERE productid = @productid AND #visible_type ORDER BY scale, years;
-- name: load_base_price_by_product_and_scale
SELECT * FROM product_price WHERE productid = @productid AND scale = @scale AND #visible_type ORDER BY years;
-- name: load_price_by_product_and_scale
SELECT * FROM product_price WHERE productid = @productid AND scale = @scale AND #visible_type ORDER BY years;
-- name: load_one_product
SELECT * FROM product_info WHERE productid = @id;
-- name: load_one_type
SELECT * FROM product_type WHERE typeid = @id;
-- name: load_one_price
SELECT * FROM product_price WHERE priceid = @id;
-- name: load_one_price_detail
SELECT p.*, i.product_name, i.product_flag, i.scale_name, i.scale_unit, i.deal_type, i.typeid, t.type_name, t.flag
FROM product_price p INNER JOIN product_info i ON p.productid = i.productid INNER JOIN product_type t ON i.typeid = t.typeid
WHERE p.priceid = @priceid;
-- name: load_img_by_product
SELECT productid, img FROM product_info WHERE productid = @productid;
-- name: add_price_to_cart
INSERT INTO product_cart (companyid, priceid, qty) VALUES (@companyid, @priceid, IFNULL(@qty, 1));
-- name: load_price_by_ids
SELECT p.*, i.product_name, i.product_flag, i.deal_type, i.typeid, t.flag
FROM product_price p INNER JOIN product_info i ON p.productid = i.productid INNER JOIN product_type t ON i.typeid = t.typeid
WHERE p.priceid IN (#priceids);
-- name: load_customer_product
SELECT b.*, i.typeid, i.product_name, i.product_flag, i.deal_type FROM global_company_product b INNER JOIN product_info i ON b.productid = i.productid
WHERE b.companyid = @companyid ORDER BY b.balanceid;
-- name: load_customer_product_by_productid
SELECT b.*, i.typeid, i.product_name, i.product_flag, i.deal_type FROM global_company_product b INNER JOIN product_info i ON b.productid = i.productid
WHERE b.companyid = @companyid AND b.productid = @productid;
-- name: load_customer_product_by_flag
SELECT b.*, i.typeid, i.product_name, i.product_flag, i.deal_type, i.balance_url, i.balance_url_type
FROM global_company_product b INNER JOIN product_info i ON b.productid = i.productid INNER JOIN product_type t ON i.typeid = t.typeid
WHERE b.companyid = @companyid AND t.flag = @flag ORDER BY b.balanceid;
-- name: insert_balance
INSERT INTO global_company_product (companyid, productid, priceid, total_count, balance_count, scale, years, end_time)
VALUES (@companyid, @productid, @priceid, @total_count, @balance_count, @scale, @years, @end_time);
-- name: update_balance
UPDATE global_company_product SET priceid = @priceid, productid = (SELECT productid FROM product_price WHERE priceid = @priceid), total_count = total_count + @total_count, balance_count = balance_count + @balance_count,
  scale = scale + @scale, years = years + @years, end_time = GREATEST(IFNULL(end_time, NOW()), NOW()) + INTERVAL @years YEAR
WHERE balanceid = @balanceid;
-- name: load_product_by_flag
SELECT i.*, t.type_name FROM product_info i INNER JOIN product_type t ON i.typeid = t.typeid
WHERE t.flag = @flag AND i.product_flag = @product_flag ORDER BY i.orderindex;
-- name: load_one_price_detail_by_companyinfo
SELECT i.productid, i.product_name, i.product_flag, i.typeid, c.usercount AS scale, c.expiredate
FROM global_company c INNER JOIN product_info i ON i.product_flag = c.lk_version
INNER JOIN product_type t ON i.typeid = t.typeid AND t.flag = @flag
WHERE c.companyid = @companyid AND i.for_set_agent = 0 AND t.typeid = (SELECT MIN(typeid) FROM product_type WHERE flag = @flag);
